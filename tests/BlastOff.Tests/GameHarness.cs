using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using GardaRix;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

namespace BlastOff.Tests
{
    /// <summary>
    /// Makes and steps the real Game1 under Xvfb, its keyboard-driven pad pressed through SDL's key state
    /// (the keys the pad stand-in copies). Every frame is one update of 1/60 s, however slow the machine.
    /// </summary>
    internal static unsafe class GameHarness
    {
        [DllImport("libSDL2-2.0.so.0")] static extern byte* SDL_GetKeyboardState(IntPtr numkeys);
        [DllImport("libSDL2-2.0.so.0")] static extern void SDL_JoystickUpdate();

        /// <summary>SDL scancodes of the pad's keys (stubs/Controller/StartupHook.cs).</summary>
        public const int A = 4, B = 5, Y = 28, Back = 42, StartKey = 22, LB = 225, RB = 229, Up = 82, Down = 81, Left = 80, Right = 79;

        /// <summary>
        /// Attaches the controller stand-in and makes a new Game1, stepped one frame (its logo movie playing).
        /// </summary>
        public static Game1 Start()
        {
            // MonoGame 3.8.3 closes OpenAL when a Game is disposed but stays marked initialized: mark it not, so this game opens it again.
            FieldInfo audio = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            audio.SetValue(null, Enum.ToObject(audio.FieldType, 0));
            // Attached before Game1 is made, so the game's first GetState finds the pad connected.
            StartupHook.Initialize();
            Game1 game = new Game1();
            game.MaxElapsedTime = game.TargetElapsedTime; // one 1/60 s update a frame, however slow the machine
            game.RunOneFrame();
            return game;
        }

        /// <summary>
        /// Starts Game1, plays its logo to the end and picks controller one as pressing A does (signed in).
        /// </summary>
        public static Game1 Launch()
        {
            Game1 game = Start();
            // Movie time in seconds, enough to run the logo to its end.
            game.swfMovies.Update(60);
            game.controllerSelected = true;
            // Signs in at the first connected pad's index. Nothing changes if a profile is already
            // signed in there.
            Guide.ShowSignIn(1, false);
            Frames(game, 2);
            return game;
        }

        /// <summary>
        /// Opens Easy's level list the way Back from a level does and starts its entry at index.
        /// </summary>
        public static void PlayEasy(Game1 game, int index)
        {
            MenuManager menu = Menus(game);
            menu.Load("Content\\Menu\\gsg_menu_main.xml");
            menu.MenuItem_Select("Easy");
            menu.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
            menu.m_menu.GetMenuWidget().SetSelected(index);
            menu.MenuItem_Select("level");
            Frames(game, 2);
        }

        /// <summary>
        /// Steps the game a number of frames. RunOneFrame pumps no SDL events, so SDL's joystick update (which
        /// runs the pad stand-in) is called here; X events stay unpumped, so none resets the keys held here.
        /// </summary>
        public static void Frames(Game1 game, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Called before the frame, so the pad state that frame reads reflects keys set
                // just before.
                SDL_JoystickUpdate();
                game.RunOneFrame();
            }
        }

        /// <summary>
        /// Holds a pad key down for some frames, then releases it for one.
        /// </summary>
        public static void Hold(Game1 game, int key, int frames)
        {
            SDL_GetKeyboardState(IntPtr.Zero)[key] = 1;
            Frames(game, frames);
            // The release frame lets the game see the key come up, so two Holds of one key read as
            // two presses.
            SDL_GetKeyboardState(IntPtr.Zero)[key] = 0;
            Frames(game, 1);
        }

        /// <summary>
        /// Presses pad keys one after another, each held for two frames.
        /// </summary>
        public static void Press(Game1 game, params int[] keys)
        {
            foreach (int key in keys)
            {
                Hold(game, key, 2);
            }
        }

        public static MenuManager Menus(Game1 game)
        {
            // Single throws unless the game has exactly one MenuManager.
            return game.Components.OfType<MenuManager>().Single();
        }

        public static object Field(object o, string name)
        {
            // Instance fields only. A private field declared on a base type is not found, and an
            // unknown name gives null, so GetValue throws.
            return o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }
    }

    /// <summary>
    /// An empty storage folder (XDG_DATA_HOME) for one test; Dispose puts the old one back and deletes it.
    /// </summary>
    internal sealed class DataFolder : IDisposable
    {
        /// <summary>
        /// Read when the object is made, before the constructor changes it. If it is null, Dispose
        /// removes the variable again.
        /// </summary>
        readonly string m_old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// The 32-digit GUID makes every instance's folder new.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "blastoff_data_" + Guid.NewGuid().ToString("N"));

        public DataFolder()
        {
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_old);
            // Recursive, so whatever the test saved goes too.
            Directory.Delete(Path, true);
        }
    }
}
