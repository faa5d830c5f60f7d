using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using GardaRix;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace BlastOff.Tests
{
    /// <summary>
    /// Issue 7: save data, unlocks, the cheat widget and trial mode, through Game1 and its menus, driven by
    /// the keyboard-driven pad through PlayHarness (run under Xvfb). Each test gets an empty storage folder (XDG_DATA_HOME).
    /// </summary>
    public class ProgressTests : IDisposable
    {
        /// <summary>SDL scancodes of the pad's keys (stubs/Controller/StartupHook.cs) that PlayHarness does not name.</summary>
        const int B = 5, Y = 28, Back = 42, RB = 229, Up = 82, Right = 79;
        const int A = PlayHarness.A, LB = PlayHarness.LB, Down = PlayHarness.Down;

        readonly string m_oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string m_data = Path.Combine(Path.GetTempPath(), "blastoff_progress_" + Guid.NewGuid().ToString("N"));

        public ProgressTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_data);
            Directory.CreateDirectory(m_data);
        }

        public void Dispose()
        {
            Guide.SimulateTrialMode = true;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_oldData);
            Directory.Delete(m_data, true);
        }

        string SaveFile
        {
            get { return Path.Combine(m_data, "SavedGames", "BlastOff", "AllPlayers", Environment.UserName + "2.xml"); }
        }

        /// <summary>
        /// PlayHarness.Launch (main menu, controller one signed in, saved data loaded), with MonoGame's sound
        /// system marked uninitialised again, since disposing an earlier Game1 shut it down.
        /// </summary>
        static Game1 Start()
        {
            FieldInfo state = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            state.SetValue(null, Enum.ToObject(state.FieldType, 0));
            return PlayHarness.Launch();
        }

        static void Press(Game1 game, params int[] keys)
        {
            foreach (int key in keys)
            {
                PlayHarness.Hold(game, key, 2);
            }
        }

        static MenuManager Menus(Game1 game)
        {
            return game.Components.OfType<MenuManager>().Single();
        }

        static int Selected(Game1 game)
        {
            return Menus(game).m_menu.GetMenuWidget().Selected();
        }

        static string Title(Game1 game)
        {
            return (string)typeof(MenuWidget_Text).GetField("m_message", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Menus(game).m_menu.GetTextWidget(0));
        }

        /// <summary> What the leaderboard does at the end of a level: the level counts as done with every astronaut and the brick score. </summary>
        static void CompleteLevel(Game1 game)
        {
            game.m_hud.m_score = game.m_currentLevel.Scores.brickedScore;
            game.m_hud.m_astCollected = game.m_AstronaughtList.Count;
            game.ToNextLevel();
        }

        [Fact]
        public void Bought_SaveThenLoad_RoundTripsProgressAndVolumes()
        {
            Guide.SimulateTrialMode = false;
            int volume;
            using (Game1 game = Start())
            {
                Press(game, Down);
                PlayHarness.Hold(game, Right, 5);
                volume = game.m_save.musicVolume;
                Assert.True(volume > 128);
                Press(game, Up, A, A, A);
                Assert.Equal(GameState.PlayingGame, game.m_gameState);
                CompleteLevel(game);
            }
            Assert.True(File.Exists(SaveFile));

            using (Game1 game = Start())
            {
                Assert.Equal(1, game.m_save.easy);
                Assert.Equal(1, game.m_save.easyBrick);
                Assert.Equal(1, game.m_save.easyGold);
                Assert.Equal(volume, game.m_save.musicVolume);
                Press(game, A, A, Up);
                Assert.Equal(3, Selected(game)); // level 1 done, then the next three open
            }
        }

        [Fact]
        public void Bought_TwelfthEasyLevel_UnlocksMediumAndShowsFinishEasyOnce()
        {
            Guide.SimulateTrialMode = false;
            using (Game1 game = Start())
            {
                Press(game, A, Down);
                Assert.Equal(0, Selected(game)); // Medium still locked
                game.m_save.easy = 0x7FF;
                Press(game, A, Up, A);
                Assert.Equal("Easy12.xml", game.m_currentLevel.Name);
                CompleteLevel(game);
                PlayHarness.Frames(game, 1);
                Assert.Equal("Easy Complete!", Title(game));

                Press(game, A, Down);
                Assert.Equal(1, Selected(game)); // Medium unlocked

                Press(game, Up, A, Up, A);
                CompleteLevel(game);
                PlayHarness.Frames(game, 1);
                Assert.Equal("Easy", Title(game)); // back to the level list, not finish_easy again
            }
        }

        [Fact]
        public void Bought_CheatSequence_UnlocksItsDifficulty()
        {
            Guide.SimulateTrialMode = false;
            using (Game1 game = Start())
            {
                Press(game, LB, RB, LB, RB, Y);
                Assert.Equal(0xFFFFFFF, game.m_save.med);
                Assert.Equal(0xFFFFFFF, game.m_save.easy);
                Assert.Equal(0, game.m_save.hard);
                Press(game, A, Down);
                Assert.Equal(1, Selected(game));
                Press(game, Down);
                Assert.Equal(2, Selected(game)); // Medium counts as done, so Hard opens too
                Press(game, Down);
                Assert.Equal(0, Selected(game)); // Insane stays locked
            }
        }

        [Fact]
        public void Trial_NeitherLoadsNorSaves()
        {
            Game1.SaveData saved = new Game1.SaveData();
            saved.easy = 0xFFF;
            Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
            using (FileStream stream = File.Create(SaveFile))
            {
                new XmlSerializer(typeof(Game1.SaveData)).Serialize(stream, saved);
            }
            string before = File.ReadAllText(SaveFile);

            using (Game1 game = Start())
            {
                Assert.Equal(0, game.m_save.easy);
                Press(game, A, A, A);
                CompleteLevel(game);
                Assert.Equal(1, game.m_save.easy);
            }
            Assert.Equal(before, File.ReadAllText(SaveFile));
        }

        [Fact]
        public void Trial_MediumIsRestricted_ThirdLevelLeadsToUpsellLevels()
        {
            using (Game1 game = Start())
            {
                game.UnlockDiff(1);
                Press(game, A, Down);
                Assert.Equal(0, Selected(game)); // Medium and Hard are off in trial

                // Game1's own way into Medium's list (as after finishing a Medium level)
                MenuManager menus = Menus(game);
                menus.Load("Content\\Menu\\gsg_menu_main.xml");
                menus.m_menu.GetMenuWidget().SetSelected(1);
                menus.MenuItem_Select("Medium");
                menus.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
                PlayHarness.Frames(game, 1);
                Press(game, Up);
                Assert.Equal(2, Selected(game)); // three levels in trial

                Press(game, A);
                Assert.Equal("Medium03.xml", game.m_currentLevel.Name);
                CompleteLevel(game);
                PlayHarness.Frames(game, 1);
                Assert.Equal("Trial Levels Complete", Title(game));
            }
        }

        [Fact]
        public void Trial_SellScreenOnFifthLevelLoad_AThenContinues()
        {
            using (Game1 game = Start())
            {
                Press(game, A, A);
                for (int load = 1; load <= 5; load++)
                {
                    Press(game, A);
                    Assert.Equal(GameState.PlayingGame, game.m_gameState);
                    Assert.Equal(load == 5, game.m_sellScreen.Visible);
                    if (load < 5)
                    {
                        Press(game, Back);
                    }
                }
                PlayHarness.Frames(game, 200);
                Press(game, A);
                Assert.False(game.m_sellScreen.Visible);
                Assert.Equal(GameState.PlayingGame, game.m_gameState);
            }
        }

        [Fact]
        public void Trial_Quit_ShowsUpsellQuit()
        {
            using (Game1 game = Start())
            {
                Press(game, Down, Down, Down, Down, Down);
                Assert.Equal(5, Selected(game));
                Press(game, A);
                Assert.Equal("Thanks For Playing", Title(game));
            }
        }
    }
}
