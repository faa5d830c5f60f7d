/*
 * Plays real levels through GameHarness: Launch gives a Game1, PlayEasy enters a level from Easy's
 * list, and Hold, Press and Frames feed input and advance frames, so each assertion reads state
 * after genuine updates. The tests cover the objects a level file creates, flight under gravity
 * and thrust, picking up an astronaut to open the wormhole, the end screen and leaderboard saving
 * a score and loading the next level, a storage folder that cannot be created, LevelRecord's XML
 * writing, crashing and resetting, and the pause menu.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using GardaRix;
using Microsoft.Xna.Framework;
using Xunit;
using static BlastOff.Tests.GameHarness;

namespace BlastOff.Tests
{
    /// <summary>
    /// A level played from Easy's list: loading, flight, astronauts, wormhole and leaderboard, crash, pause.
    /// </summary>
    public class PlayTests
    {
        /// <summary>
        /// Launches the ship after charging it for some frames, then flies on until done says so (at most 10 s).
        /// </summary>
        static void LaunchUntil(Game1 game, int chargeFrames, Func<bool> done)
        {
            // Holding A for chargeFrames frames must release the ship; done is then checked before
            // each of up to 600 more frames, and the final assert fails the test if it never
            // became true.
            Hold(game, A, chargeFrames);
            Assert.True(game.m_playerShip.m_launched);
            for (int i = 0; i < 600 && !done(); i++)
            {
                Frames(game, 1);
            }
            Assert.True(done());
        }

        [Fact]
        public void LevelFile_LoadsIntoTheObjectsItNames()
        {
            using (Game1 game = Launch())
            {
                // m_gameType is set as Easy's level menu would set it; one frame lets the load
                // finish and the state become PlayingGame.
                game.m_gameType = GameState.MenuEasy;
                game.InitLevel("Easy12.xml");
                Frames(game, 1);

                Assert.Equal(GameState.PlayingGame, game.m_gameState);
                // Level objects keep the file's order: planet, black hole, pulsar.
                Assert.Equal(new[] { typeof(Planet), typeof(BlackHole), typeof(Pulsar) }, game.m_PlanetList.Select(p => p.GetType()));
                Assert.Equal(100, game.m_PlanetList[0].RotationRadius);
                Assert.Equal(new Vector3(550, 250, 0), game.m_PlanetList[1].GetPosition());
                Assert.Equal(3, game.m_AstronaughtList.Count);
                Assert.Equal(new Vector3(-150, 200, 0), game.m_AstronaughtList[1].GetPosition());
                Assert.Equal(3, game.m_hud.m_MaxastCollected);
                Assert.Equal(new Vector3(0, -400, 0), game.m_playerShip.m_startingPlanet.GetPosition());
                Assert.Equal(new Vector3(0, 650, 0), game.m_playerShip.m_Wormhole.GetPosition());
                // The ship starts 150 above its planet's centre, (0, -400) to (0, -250).
                Assert.Equal(new Vector3(0, -250, 0), game.m_playerShip.GetPosition());
                Assert.Equal(60, game.m_playerShip.m_MaxAir);
                Assert.Equal(42000, game.m_currentLevel.Scores.brickedScore);
                Assert.Equal("menu", game.m_currentLevel.nextLevel);
                // Loading a level puts the grid, HUD and tutorial among the game's components.
                Assert.Contains(game.m_grid, game.Components);
                Assert.Contains(game.m_hud, game.Components);
                Assert.Contains(game.m_tut, game.Components);
            }
        }

        [Fact]
        public void LaunchedShip_IsPulledTowardThePlanet_FuelFallsWhileItThrusts()
        {
            using (Game1 game = Launch())
            {
                PlayEasy(game, 1); // Easy02: one planet at (-450, 50), ship pointing straight up
                Hold(game, A, 30);
                // After 30 charge frames the ship leaves straight up, X velocity zero to two
                // places, and launching has cost no fuel.
                Assert.True(game.m_playerShip.m_launched);
                Assert.Equal(0, game.m_playerShip.GetVelocity().X, 2);
                Assert.Equal(100, game.m_playerShip.m_Fuel);

                // Twenty free frames: the planet at (-450, 50) pulls the ship left, m_totalForces
                // is positive and air drains, but fuel holds at 100 while A is up.
                Frames(game, 20);
                Assert.True(game.m_playerShip.GetVelocity().X < 0);
                Assert.True(game.m_playerShip.m_totalForces > 0);
                Assert.Equal(100, game.m_playerShip.m_Fuel);
                Assert.True(game.m_playerShip.m_Air < game.m_playerShip.m_MaxAir);

                // Y speed is sampled first; holding A after launch now thrusts instead of
                // charging, so fuel falls to 90 and the speed rises.
                float speed = game.m_playerShip.GetVelocity().Y;
                Hold(game, A, 30);
                Assert.Equal(100 - 20 * 0.5f, game.m_playerShip.m_Fuel, 1); // burnRate 20 a second for half a second
                Assert.True(game.m_playerShip.GetVelocity().Y > speed);
            }
        }

        [Fact]
        public void CollectingAnAstronaut_RaisesTheCount_PlaysAstro_OpensTheWormhole()
        {
            using (Game1 game = Launch())
            {
                PlayEasy(game, 0); // Easy01: astronaut at (0, 50) straight above the ship
                Assert.False(game.m_playerShip.m_Wormhole.Enabled);
                // 130 charge frames reach the astronaut straight above; the Astro emitter appears
                // on that frame, but the wormhole opens only on the next one.
                LaunchUntil(game, 130, () => game.m_hud.m_astCollected == 1);

                Assert.Contains(game.m_particleSystem.m_emitters, e => e.m_effect == game.m_particleSystem.m_effects["Astro"]);
                Frames(game, 1);
                Assert.True(game.m_playerShip.m_Wormhole.Enabled);
            }
        }

        [Fact]
        public void WormholeWithEnoughAstronauts_EndScreenTallies_LeaderboardSavesTheScore_NextLevelLoads()
        {
            // DataFolder gives the game an empty storage folder and, being the outer using, is
            // disposed after the game.
            using (DataFolder data = new DataFolder())
            using (Game1 game = Launch())
            {
                PlayEasy(game, 0);
                LaunchUntil(game, 130, () => game.m_gameState == GameState.EndOfLevelScreen);
                Assert.True(game.m_playerShip.Finished);

                Hold(game, StartKey, 2); // skip the tally to its total
                game.m_endScreen.Reset(); // shown again: the tally starts afresh
                Frames(game, 2);
                // m_showTotal being false after Reset and two frames shows the tally restarted
                // instead of keeping its earlier total.
                Assert.False((bool)Field(game.m_endScreen, "m_showTotal"));
                // The first START skips the fresh tally to its total and the second leaves the end
                // screen for the leaderboard.
                Hold(game, StartKey, 2);
                Hold(game, StartKey, 2);
                Assert.Equal(GameState.Leaderboard, game.m_gameState);
                int score = game.m_hud.m_score;
                Assert.InRange(score, 10000 + 5000 + 1, 10000 + 5000 + 5000 + 5000); // astronaut, full crew, fuel and air

                Frames(game, 5); // the leaderboard waits 0.05 s before it takes input
                Hold(game, A, 2);
                Frames(game, 2);
                // Pressing A on the leaderboard writes the score to HighScores3.xml in the storage
                // folder and loads Easy02 as the next level.
                string file = Path.Combine(data.Path, "SavedGames", "BlastOff", "AllPlayers", "HighScores3.xml");
                Assert.Contains("<score>" + score + "</score>", File.ReadAllText(file));
                Assert.Equal(GameState.PlayingGame, game.m_gameState);
                Assert.Equal("Easy02.xml", game.m_currentLevelName);
            }
        }

        [Fact]
        public void StorageThatWillNotOpen_LevelIsStillPlayedThroughTheLeaderboardToTheNext()
        {
            using (DataFolder data = new DataFolder())
            {
                // A plain file named BlastOff sits where the container folder would go, so that
                // folder cannot be made; the level must still pass through the end screen and
                // leaderboard to Easy02.
                Directory.CreateDirectory(Path.Combine(data.Path, "SavedGames"));
                File.WriteAllText(Path.Combine(data.Path, "SavedGames", "BlastOff"), ""); // no container folder can be made
                using (Game1 game = Launch())
                {
                    PlayEasy(game, 0);
                    LaunchUntil(game, 130, () => game.m_gameState == GameState.EndOfLevelScreen);
                    Hold(game, StartKey, 2);
                    Hold(game, StartKey, 2);
                    Assert.Equal(GameState.Leaderboard, game.m_gameState);

                    Frames(game, 5);
                    Hold(game, A, 2);
                    Frames(game, 2);
                    Assert.Equal(GameState.PlayingGame, game.m_gameState);
                    Assert.Equal("Easy02.xml", game.m_currentLevelName);
                }
            }
        }

        [Fact]
        public void LevelRecordSave_WritesEveryScore_AddingRecordsTheLevelLacked()
        {
            XmlDocument doc = new XmlDocument();
            // The document already holds one Record for Ixrero at 16000; after Save the three
            // records appear once each in list order, so that existing one is not written twice.
            doc.LoadXml("<Level><name>Easy01.xml</name><Record><name>Ixrero</name><score>16000</score></Record></Level>");
            LevelRecord record = new LevelRecord();
            record.highScores.Add(new ScoreRecord("Ann", 30000));
            record.highScores.Add(new ScoreRecord("Ixrero", 16000));
            record.highScores.Add(new ScoreRecord("Bob", 9000));
            record.Save(doc.DocumentElement);

            Assert.Equal(new[] { "Ann", "Ixrero", "Bob" }, doc.SelectNodes("/Level/Record/name").Cast<XmlNode>().Select(n => n.InnerText));
            // XPath positions start at 1, so Record[3] is Bob's.
            Assert.Equal("9000", doc.SelectSingleNode("/Level/Record[3]/score").InnerText);
        }

        [Fact]
        public void Crash_ExplodesTheShip_ThenResetsItOnItsPlanet()
        {
            using (Game1 game = Launch())
            {
                PlayEasy(game, 1);
                // Easy02's ship turned by 27 frames of Left and sent off with a 48-frame charge
                // hits the planet; the Explode emitter marks the crash.
                Hold(game, Left, 27); // aim at the planet
                LaunchUntil(game, 48, () => game.m_playerShip.Dead);
                Assert.Contains(game.m_particleSystem.m_emitters, e => e.m_effect == game.m_particleSystem.m_effects["Explode"]);

                LaunchUntilReset(game);
            }
        }

        /// <summary>
        /// Runs up to 600 frames until the ship is neither dead nor launched, then checks it is
        /// back at (0, -250), the start point of the level both callers play.
        /// </summary>
        static void LaunchUntilReset(Game1 game)
        {
            for (int i = 0; i < 600 && (game.m_playerShip.Dead || game.m_playerShip.m_launched); i++)
            {
                Frames(game, 1);
            }
            Assert.False(game.m_playerShip.Dead);
            Assert.False(game.m_playerShip.m_launched);
            Assert.Equal(new Vector3(0, -250, 0), game.m_playerShip.GetPosition());
            Frames(game, 20); // the ship lands back on its planet
        }

        [Fact]
        public void PauseRetryAndLB_ResetTheFlight_PauseExitGoesToTheMainMenu()
        {
            using (Game1 game = Launch())
            {
                PlayEasy(game, 1);
                Hold(game, A, 30);
                // START in flight pauses; ten paused frames leave the ship exactly where it was.
                Hold(game, StartKey, 2);
                Assert.True(game.m_paused);
                Vector3 position = game.m_playerShip.GetPosition();
                Frames(game, 10);
                Assert.Equal(position, game.m_playerShip.GetPosition());

                // Down then A picks the pause menu's second entry, which unpauses and resets the
                // flight.
                Hold(game, Down, 2);
                Hold(game, A, 2);
                Assert.False(game.m_paused);
                LaunchUntilReset(game);

                Hold(game, A, 30);
                // LB in flight kills the ship at once, and the same reset follows.
                Hold(game, LB, 2);
                Assert.True(game.m_playerShip.Dead);
                LaunchUntilReset(game);

                // Two Downs from the top of the pause menu reach its exit entry: the game goes to
                // MainMenu, hides the ship and shows the menu manager with a live menu widget.
                Hold(game, StartKey, 2);
                Hold(game, Down, 2);
                Hold(game, Down, 2);
                Hold(game, A, 2);
                Assert.Equal(GameState.MainMenu, game.m_gameState);
                Assert.False(game.m_playerShip.Visible);
                MenuManager menu = Menus(game);
                Assert.True(menu.Visible);
                Assert.NotNull(menu.m_menu.GetMenuWidget());
            }
        }
    }
}
