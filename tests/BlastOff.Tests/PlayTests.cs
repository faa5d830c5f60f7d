using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using GardaRix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace BlastOff.Tests
{
    /// <summary>
    /// Makes and steps the real Game1 under Xvfb: past the logo, controller picked and signed in,
    /// its keyboard-driven pad pressed through SDL's key state (the keys the pad stand-in copies).
    /// </summary>
    internal static unsafe class PlayHarness
    {
        [DllImport("libSDL2-2.0.so.0")] static extern byte* SDL_GetKeyboardState(IntPtr numkeys);
        [DllImport("libSDL2-2.0.so.0")] static extern void SDL_PumpEvents();

        /// <summary>SDL scancodes of the pad's keys (stubs/Controller/StartupHook.cs).</summary>
        public const int A = 4, StartKey = 22, LB = 225, Down = 81;

        /// <summary>
        /// Starts Game1, plays its logo to the end and picks controller one as pressing A does (signed in).
        /// </summary>
        public static Game1 Launch()
        {
            // MonoGame 3.8.3 closes OpenAL when a Game is disposed but stays marked initialized: mark it not, so this game opens it again.
            FieldInfo audio = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            audio.SetValue(null, Enum.ToObject(audio.FieldType, 0));
            StartupHook.Initialize();
            Game1 game = new Game1();
            game.MaxElapsedTime = game.TargetElapsedTime; // one 1/60 s update a frame, however slow the machine
            game.RunOneFrame();
            game.swfMovies.Update(60);
            game.controllerSelected = true;
            Guide.ShowSignIn(1, false);
            Frames(game, 2);
            return game;
        }

        /// <summary>
        /// Opens Easy's level list the way Back from a level does and starts its entry at index.
        /// </summary>
        public static void PlayEasy(Game1 game, int index)
        {
            MenuManager menu = game.Components.OfType<MenuManager>().First();
            menu.Load("Content\\Menu\\gsg_menu_main.xml");
            menu.MenuItem_Select("Easy");
            menu.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
            menu.m_menu.GetMenuWidget().SetSelected(index);
            menu.MenuItem_Select("level");
            Frames(game, 2);
        }

        /// <summary>
        /// Steps the game a number of frames (RunOneFrame pumps no SDL events, so the pad is updated here).
        /// </summary>
        public static void Frames(Game1 game, int count)
        {
            for (int i = 0; i < count; i++)
            {
                SDL_PumpEvents();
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
            SDL_GetKeyboardState(IntPtr.Zero)[key] = 0;
            Frames(game, 1);
        }
    }

    /// <summary>
    /// A level played from Easy's list: loading, flight, astronauts, wormhole and leaderboard, crash, pause.
    /// </summary>
    public class PlayTests
    {
        const int Left = 80;

        /// <summary>
        /// Launches the ship after charging it for some frames, then flies on until done says so (at most 10 s).
        /// </summary>
        static void LaunchUntil(Game1 game, int chargeFrames, Func<bool> done)
        {
            PlayHarness.Hold(game, PlayHarness.A, chargeFrames);
            Assert.True(game.m_playerShip.m_launched);
            for (int i = 0; i < 600 && !done(); i++)
            {
                PlayHarness.Frames(game, 1);
            }
            Assert.True(done());
        }

        [Fact]
        public void LevelFile_LoadsIntoTheObjectsItNames()
        {
            using (Game1 game = PlayHarness.Launch())
            {
                game.m_gameType = GameState.MenuEasy;
                game.InitLevel("Easy12.xml");
                PlayHarness.Frames(game, 1);

                Assert.Equal(GameState.PlayingGame, game.m_gameState);
                Assert.Equal(new[] { typeof(Planet), typeof(BlackHole), typeof(Pulsar) }, game.m_PlanetList.Select(p => p.GetType()));
                Assert.Equal(100, game.m_PlanetList[0].RotationRadius);
                Assert.Equal(new Vector3(550, 250, 0), game.m_PlanetList[1].GetPosition());
                Assert.Equal(3, game.m_AstronaughtList.Count);
                Assert.Equal(new Vector3(-150, 200, 0), game.m_AstronaughtList[1].GetPosition());
                Assert.Equal(3, game.m_hud.m_MaxastCollected);
                Assert.Equal(new Vector3(0, -400, 0), game.m_playerShip.m_startingPlanet.GetPosition());
                Assert.Equal(new Vector3(0, 650, 0), game.m_playerShip.m_Wormhole.GetPosition());
                Assert.Equal(new Vector3(0, -250, 0), game.m_playerShip.GetPosition());
                Assert.Equal(60, game.m_playerShip.m_MaxAir);
                Assert.Equal(42000, game.m_currentLevel.Scores.brickedScore);
                Assert.Equal("menu", game.m_currentLevel.nextLevel);
                Assert.Contains(game.m_grid, game.Components);
                Assert.Contains(game.m_hud, game.Components);
                Assert.Contains(game.m_tut, game.Components);
            }
        }

        [Fact]
        public void LaunchedShip_IsPulledTowardThePlanet_FuelFallsWhileItThrusts()
        {
            using (Game1 game = PlayHarness.Launch())
            {
                PlayHarness.PlayEasy(game, 1); // Easy02: one planet at (-450, 50), ship pointing straight up
                PlayHarness.Hold(game, PlayHarness.A, 30);
                Assert.True(game.m_playerShip.m_launched);
                Assert.Equal(0, game.m_playerShip.GetVelocity().X, 2);
                Assert.Equal(100, game.m_playerShip.m_Fuel);

                PlayHarness.Frames(game, 20);
                Assert.True(game.m_playerShip.GetVelocity().X < 0);
                Assert.True(game.m_playerShip.m_totalForces > 0);
                Assert.Equal(100, game.m_playerShip.m_Fuel);
                Assert.True(game.m_playerShip.m_Air < game.m_playerShip.m_MaxAir);

                float speed = game.m_playerShip.GetVelocity().Y;
                PlayHarness.Hold(game, PlayHarness.A, 30);
                Assert.Equal(100 - 20 * 0.5f, game.m_playerShip.m_Fuel, 1); // burnRate 20 a second for half a second
                Assert.True(game.m_playerShip.GetVelocity().Y > speed);
            }
        }

        [Fact]
        public void CollectingAnAstronaut_RaisesTheCount_PlaysAstro_OpensTheWormhole()
        {
            using (Game1 game = PlayHarness.Launch())
            {
                PlayHarness.PlayEasy(game, 0); // Easy01: astronaut at (0, 50) straight above the ship
                Assert.False(game.m_playerShip.m_Wormhole.Enabled);
                LaunchUntil(game, 130, () => game.m_hud.m_astCollected == 1);

                Assert.Contains(game.m_particleSystem.m_emitters, e => e.m_effect == game.m_particleSystem.m_effects["Astro"]);
                PlayHarness.Frames(game, 1);
                Assert.True(game.m_playerShip.m_Wormhole.Enabled);
            }
        }

        [Fact]
        public void WormholeWithEnoughAstronauts_EndScreenTallies_LeaderboardSavesTheScore_NextLevelLoads()
        {
            string data = Path.Combine(Path.GetTempPath(), "blastoff-play-" + Guid.NewGuid());
            string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            try
            {
                using (Game1 game = PlayHarness.Launch())
                {
                    PlayHarness.PlayEasy(game, 0);
                    LaunchUntil(game, 130, () => game.m_gameState == GameState.EndOfLevelScreen);
                    Assert.True(game.m_playerShip.Finished);

                    PlayHarness.Hold(game, PlayHarness.StartKey, 2); // skip the tally to its total
                    PlayHarness.Hold(game, PlayHarness.StartKey, 2);
                    Assert.Equal(GameState.Leaderboard, game.m_gameState);
                    int score = game.m_hud.m_score;
                    Assert.InRange(score, 10000 + 5000 + 1, 10000 + 5000 + 5000 + 5000); // astronaut, full crew, fuel and air

                    PlayHarness.Frames(game, 5); // the leaderboard waits 0.05 s before it takes input
                    PlayHarness.Hold(game, PlayHarness.A, 2);
                    PlayHarness.Frames(game, 2);
                    string file = Path.Combine(data, "SavedGames", "BlastOff", "AllPlayers", "HighScores3.xml");
                    Assert.Contains("<score>" + score + "</score>", File.ReadAllText(file));
                    Assert.Equal(GameState.PlayingGame, game.m_gameState);
                    Assert.Equal("Easy02.xml", game.m_currentLevelName);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void Crash_ExplodesTheShip_ThenResetsItOnItsPlanet()
        {
            using (Game1 game = PlayHarness.Launch())
            {
                PlayHarness.PlayEasy(game, 1);
                PlayHarness.Hold(game, Left, 27); // aim at the planet
                LaunchUntil(game, 48, () => game.m_playerShip.Dead);
                Assert.Contains(game.m_particleSystem.m_emitters, e => e.m_effect == game.m_particleSystem.m_effects["Explode"]);

                LaunchUntilReset(game);
            }
        }

        static void LaunchUntilReset(Game1 game)
        {
            for (int i = 0; i < 600 && (game.m_playerShip.Dead || game.m_playerShip.m_launched); i++)
            {
                PlayHarness.Frames(game, 1);
            }
            Assert.False(game.m_playerShip.Dead);
            Assert.False(game.m_playerShip.m_launched);
            Assert.Equal(new Vector3(0, -250, 0), game.m_playerShip.GetPosition());
            PlayHarness.Frames(game, 20); // the ship lands back on its planet
        }

        [Fact]
        public void PauseRetryAndLB_ResetTheFlight_PauseExitGoesToTheMainMenu()
        {
            using (Game1 game = PlayHarness.Launch())
            {
                PlayHarness.PlayEasy(game, 1);
                PlayHarness.Hold(game, PlayHarness.A, 30);
                PlayHarness.Hold(game, PlayHarness.StartKey, 2);
                Assert.True(game.m_paused);
                Vector3 position = game.m_playerShip.GetPosition();
                PlayHarness.Frames(game, 10);
                Assert.Equal(position, game.m_playerShip.GetPosition());

                PlayHarness.Hold(game, PlayHarness.Down, 2);
                PlayHarness.Hold(game, PlayHarness.A, 2);
                Assert.False(game.m_paused);
                LaunchUntilReset(game);

                PlayHarness.Hold(game, PlayHarness.A, 30);
                PlayHarness.Hold(game, PlayHarness.LB, 2);
                Assert.True(game.m_playerShip.Dead);
                LaunchUntilReset(game);

                PlayHarness.Hold(game, PlayHarness.StartKey, 2);
                PlayHarness.Hold(game, PlayHarness.Down, 2);
                PlayHarness.Hold(game, PlayHarness.Down, 2);
                PlayHarness.Hold(game, PlayHarness.A, 2);
                Assert.Equal(GameState.MainMenu, game.m_gameState);
                Assert.False(game.m_playerShip.Visible);
                MenuManager menu = game.Components.OfType<MenuManager>().First();
                Assert.True(menu.Visible);
                Assert.NotNull(menu.m_menu.GetMenuWidget());
            }
        }
    }
}
