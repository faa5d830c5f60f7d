/*
 * Checks save data and unlock rules through a full Game1: the bought game saving and reloading its
 * SaveData, unlocks after the twelfth Easy level, the cheat button sequence, trial mode neither
 * loading nor saving, trial limits on Medium and its upsell screens, the sell screen on the fifth
 * level load, and the trial quit screen. Each test owns a DataFolder, and Dispose puts
 * Guide.SimulateTrialMode back to true after tests that turned it off. Selected and Title read the
 * current menu's selection and its title text, the latter by reflection.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using GardaRix;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using static BlastOff.Tests.GameHarness;

namespace BlastOff.Tests
{
    /// <summary>
    /// Save data, unlocks, the cheat widget and trial mode, through Game1 and its menus, driven by
    /// the keyboard-driven pad through GameHarness (run under Xvfb). Each test gets an empty storage folder (XDG_DATA_HOME).
    /// </summary>
    public class ProgressTests : IDisposable
    {
        readonly DataFolder m_data = new DataFolder();

        public void Dispose()
        {
            // Trial mode is static Guide state and the trial tests rely on it being true, so it is
            // restored here.
            Guide.SimulateTrialMode = true;
            m_data.Dispose();
        }

        string SaveFile
        {
            // The save file is named by the OS user name plus 2.xml, in the same AllPlayers folder
            // the leaderboard uses.
            get { return Path.Combine(m_data.Path, "SavedGames", "BlastOff", "AllPlayers", Environment.UserName + "2.xml"); }
        }

        static int Selected(Game1 game)
        {
            return Menus(game).m_menu.GetMenuWidget().Selected();
        }

        static string Title(Game1 game)
        {
            // The first text widget's private m_message holds the screen's title, such as Easy or
            // Easy Complete!.
            return (string)Field(Menus(game).m_menu.GetTextWidget(0), "m_message");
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
            using (Game1 game = Launch())
            {
                // Down, then five frames of Right raise music volume past 128; Up returns to the
                // top and three As reach play.
                Press(game, Down);
                Hold(game, Right, 5);
                volume = game.m_save.musicVolume;
                Assert.True(volume > 128);
                Press(game, Up, A, A, A);
                Assert.Equal(GameState.PlayingGame, game.m_gameState);
                CompleteLevel(game);
            }
            // Disposing the bought game leaves its save file on disk.
            Assert.True(File.Exists(SaveFile));

            using (Game1 game = Launch())
            {
                // Finishing the first level at brick score sets bit 0 of the easy, brick and gold
                // masks.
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
            using (Game1 game = Launch())
            {
                Press(game, A, Down);
                Assert.Equal(0, Selected(game)); // Medium still locked
                // The easy mask is set by hand so that Up in the level list picks Easy12.
                game.m_save.easy = 0x7FF;
                Press(game, A, Up, A);
                Assert.Equal("Easy12.xml", game.m_currentLevel.Name);
                CompleteLevel(game);
                Frames(game, 1);
                // Finishing Easy12 the first time shows the finish-Easy screen.
                Assert.Equal("Easy Complete!", Title(game));

                Press(game, A, Down);
                Assert.Equal(1, Selected(game)); // Medium unlocked

                // Replaying and finishing Easy12 returns to the level list instead.
                Press(game, Up, A, Up, A);
                CompleteLevel(game);
                Frames(game, 1);
                Assert.Equal("Easy", Title(game)); // back to the level list, not finish_easy again
            }
        }

        [Fact]
        public void Bought_CheatSequence_UnlocksItsDifficulty()
        {
            Guide.SimulateTrialMode = false;
            using (Game1 game = Launch())
            {
                // The cheat fills the Medium and Easy masks but not Hard; the difficulty list then
                // reaches Medium and Hard, while Insane stays locked.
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
            // A save marking Easy levels done is written first in the same XmlSerializer format;
            // in trial the game starts at 0, keeps progress only in memory, and leaves the file's
            // text unchanged.
            Game1.SaveData saved = new Game1.SaveData();
            saved.easy = 0xFFF;
            Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
            using (FileStream stream = File.Create(SaveFile))
            {
                new XmlSerializer(typeof(Game1.SaveData)).Serialize(stream, saved);
            }
            string before = File.ReadAllText(SaveFile);

            using (Game1 game = Launch())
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
            using (Game1 game = Launch())
            {
                // Even after UnlockDiff(1), trial keeps Medium unselectable in the difficulty
                // list.
                game.UnlockDiff(1);
                Press(game, A, Down);
                Assert.Equal(0, Selected(game)); // Medium and Hard are off in trial

                // Game1's own way into Medium's list (as after finishing a Medium level)
                MenuManager menus = Menus(game);
                menus.Load("Content\\Menu\\gsg_menu_main.xml");
                menus.m_menu.GetMenuWidget().SetSelected(1);
                menus.MenuItem_Select("Medium");
                menus.Menu_Change("Content\\Menu\\gsg_menu_level.xml");
                Frames(game, 1);
                // Up from the top of Medium's list lands on index 2, the last of the three trial
                // levels.
                Press(game, Up);
                Assert.Equal(2, Selected(game)); // three levels in trial

                Press(game, A);
                Assert.Equal("Medium03.xml", game.m_currentLevel.Name);
                // Finishing Medium03 in trial leads to the Trial Levels Complete screen.
                CompleteLevel(game);
                Frames(game, 1);
                Assert.Equal("Trial Levels Complete", Title(game));
            }
        }

        [Fact]
        public void Trial_SellScreenOnFifthLevelLoad_AThenContinues()
        {
            using (Game1 game = Launch())
            {
                Press(game, A, A);
                // Each pass starts a level and Back leaves it, so the sell screen shows only on
                // the fifth load.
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
                Frames(game, 200);
                // After 200 frames, A closes the sell screen and play continues.
                Press(game, A);
                Assert.False(game.m_sellScreen.Visible);
                Assert.Equal(GameState.PlayingGame, game.m_gameState);
            }
        }

        [Fact]
        public void Trial_Quit_ShowsUpsellQuit()
        {
            using (Game1 game = Launch())
            {
                // Five Downs select the sixth main-menu entry, which in trial shows the thank-you
                // screen.
                Press(game, Down, Down, Down, Down, Down);
                Assert.Equal(5, Selected(game));
                Press(game, A);
                Assert.Equal("Thanks For Playing", Title(game));
            }
        }
    }
}
