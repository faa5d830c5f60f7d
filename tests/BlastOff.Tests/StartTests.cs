using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using GardaRix;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace BlastOff.Tests
{
    /// <summary>
    /// The game as a player starts it: the real Game1 stepped frame by frame (run under Xvfb), driven through
    /// the keyboard-driven controller stand-in.
    /// </summary>
    public class StartTests
    {
        [DllImport("libSDL2-2.0.so.0")] static extern System.IntPtr SDL_GetKeyboardState(System.IntPtr numkeys);
        [DllImport("libSDL2-2.0.so.0")] static extern void SDL_JoystickUpdate();

        const int KeyA = 4, KeyB = 5, KeyRight = 79, KeyDown = 81;

        /// <summary>
        /// Attaches the controller stand-in, then steps a new Game1 until its logo movie has ended.
        /// </summary>
        static Game1 StartToMainMenu()
        {
            // MonoGame 3.8.3 closes OpenAL when any Game is disposed and never reopens it: mark sound as not started.
            FieldInfo state = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            state.SetValue(null, System.Enum.ToObject(state.FieldType, 0));
            StartupHook.Initialize();
            Game1 game = new Game1();
            game.RunOneFrame();
            Assert.True(game.swfMovies.CurrentFrame < game.swfMovies.Definition.Frames.Count - 1);
            for (int i = 0; i < 1000 && game.swfMovies.CurrentFrame < game.swfMovies.Definition.Frames.Count - 1; i++)
            {
                game.RunOneFrame();
            }
            game.RunOneFrame();
            return game;
        }

        /// <summary>
        /// Marks a key (SDL scancode) held in SDL's keyboard state for a few frames, then lets it go. RunOneFrame
        /// pumps no SDL events, so SDL's joystick update (which runs the controller stand-in) is called each frame.
        /// </summary>
        static void Press(Game1 game, int key)
        {
            Marshal.WriteByte(SDL_GetKeyboardState(System.IntPtr.Zero), key, 1);
            for (int i = 0; i < 3; i++)
            {
                SDL_JoystickUpdate();
                game.RunOneFrame();
            }
            Marshal.WriteByte(SDL_GetKeyboardState(System.IntPtr.Zero), key, 0);
            for (int i = 0; i < 3; i++)
            {
                SDL_JoystickUpdate();
                game.RunOneFrame();
            }
        }

        static MenuManager Menus(Game1 game)
        {
            return game.Components.OfType<MenuManager>().Single();
        }

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Text and active flag of each item of the current menu, as "text" or "text (locked)".
        /// </summary>
        static string[] Items(Game1 game)
        {
            return ((IEnumerable)Field(Menus(game).m_menu.GetMenuWidget(), "m_items")).Cast<object>()
                .Select(item => (string)Field(item, "text") + ((bool)Field(item, "active") ? "" : " (locked)")).ToArray();
        }

        [Fact]
        public void Start_LogoEnds_MainMenuShowsWithMusicIn1280x720()
        {
            using (Game1 game = StartToMainMenu())
            {
                Assert.Equal(1280, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(720, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                Assert.Equal(GameState.MainMenu, game.m_gameState);
                Assert.Equal(new[] { "Start Game", "Music", "Sound", "Storage Device", "Unlock Full Game", "Quit" }, Items(game));
                Assert.Equal("Music", game.m_music.Name);
                Assert.True(game.m_music.IsPlaying);
            }
        }

        [Fact]
        public void Menus_ASignsInAndStarts_TrialLocksMediumToInsane_EasyListsItsLevels_BGoesBack()
        {
            using (Game1 game = StartToMainMenu())
            {
                Press(game, KeyA);
                Assert.True(game.controllerSelected);
                Assert.Contains(Gamer.SignedInGamers.Cast<SignedInGamer>(), g => g.PlayerIndex == game.m_controll_Index);
                Assert.Equal(new[] { "Easy", "Medium (locked)", "Hard (locked)", "Insane (locked)" }, Items(game));

                Press(game, KeyA);
                string[] levels = Items(game);
                Assert.Equal(new[] { "First Flight", "Side Pull", "Two Aboard" }, levels.Take(3));
                Assert.All(levels.Skip(3), item => Assert.Equal("???? (locked)", item));

                Press(game, KeyB);
                Assert.Equal("Easy", Items(game)[0]);
            }
        }

        [Fact]
        public void VolumeSlider_RightOnSound_RaisesTheDefaultCategoryVolume_PlaysVolumeTest()
        {
            using (Game1 game = StartToMainMenu())
            {
                Press(game, KeyA);
                Press(game, KeyB);
                Press(game, KeyDown);
                Press(game, KeyDown);
                int before = game.m_save.soundVolume;
                Cue unplayed = (Cue)Field(Menus(game), "sfxCue");
                Press(game, KeyRight);

                Assert.True(game.m_save.soundVolume > before);
                float[] volume = (float[])Field(game.audioEngine.GetCategory("Default"), "_volume");
                Assert.Equal(game.m_save.soundVolume / 256f, volume[0]);
                Cue cue = (Cue)Field(Menus(game), "sfxCue");
                Assert.NotSame(unplayed, cue);
                Assert.Equal("VolumeTest", cue.Name);
                Assert.True(cue.IsPlaying || cue.IsStopped);
            }
        }
    }
}
