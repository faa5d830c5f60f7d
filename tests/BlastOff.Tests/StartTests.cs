/*
 * Tests that start the real game through GameHarness's Start and step it with Frames and Hold,
 * pressing pad keys and reading private game and menu state through Field and Menus. Each test
 * calls StartToMainMenu first, so it starts from the main menu after the logo movie, with its
 * items listed by Items. Key presses go through Press, which steps frames with the key up after
 * holding it, so the assertions that follow see the menu after it has handled the key. Expected
 * lists are full text arrays, so any change to menu wording or order fails them.
 */
using System.Collections;
using System.Linq;
using GardaRix;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using static BlastOff.Tests.GameHarness;

namespace BlastOff.Tests
{
    /// <summary>
    /// The game as a player starts it: the real Game1 stepped frame by frame (run under Xvfb), driven through
    /// the keyboard-driven controller stand-in.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Steps a new Game1 until its logo movie has ended.
        /// </summary>
        static Game1 StartToMainMenu()
        {
            Game1 game = Start();
            // The logo must not be on its last frame yet, so the loop below really waits for it to
            // play through.
            Assert.True(game.swfMovies.CurrentFrame < game.swfMovies.Definition.Frames.Count - 1);
            // The last frame index is Count - 1. The 1000-frame bound ends the loop if the movie
            // never reaches that frame, and the menu asserts then fail.
            for (int i = 0; i < 1000 && game.swfMovies.CurrentFrame < game.swfMovies.Definition.Frames.Count - 1; i++)
            {
                Frames(game, 1);
            }
            // One more frame after the logo's last frame lets the game act on the ended movie
            // before the state is checked.
            Frames(game, 1);
            return game;
        }

        /// <summary>
        /// Holds a pad key for three frames, then leaves it up for three.
        /// </summary>
        static void Press(Game1 game, int key)
        {
            Hold(game, key, 3);
            Frames(game, 2);
        }

        /// <summary>
        /// Text and active flag of each item of the current menu, as "text" or "text (locked)".
        /// </summary>
        static string[] Items(Game1 game)
        {
            // Reads the menu widget's private m_items list and maps each item to its text, adding
            // " (locked)" when its active flag is false. An active "Easy" stays "Easy", and an
            // inactive "Medium" becomes "Medium (locked)".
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
                // The first A selects the controller that pressed it. Its index must match a
                // signed-in gamer, and the difficulty list replaces the main menu.
                Press(game, A);
                Assert.True(game.controllerSelected);
                Assert.Contains(Gamer.SignedInGamers.Cast<SignedInGamer>(), g => g.PlayerIndex == game.m_controll_Index);
                Assert.Equal(new[] { "Easy", "Medium (locked)", "Hard (locked)", "Insane (locked)" }, Items(game));

                // A on the first difficulty opens its level list. Only the first three levels are
                // named, and every later entry reads "???? (locked)".
                Press(game, A);
                string[] levels = Items(game);
                Assert.Equal(new[] { "First Flight", "Side Pull", "Two Aboard" }, levels.Take(3));
                Assert.All(levels.Skip(3), item => Assert.Equal("???? (locked)", item));

                Press(game, B);
                Assert.Equal("Easy", Items(game)[0]);
            }
        }

        [Fact]
        public void VolumeSlider_RightOnSound_RaisesTheDefaultCategoryVolume_PlaysVolumeTest()
        {
            using (Game1 game = StartToMainMenu())
            {
                // A then B goes into the difficulty list and back to the main menu with a
                // controller now selected. The two Downs move from "Start Game" past "Music" to
                // "Sound".
                Press(game, A);
                Press(game, B);
                Press(game, Down);
                Press(game, Down);
                int before = game.m_save.soundVolume;
                // The cue is taken before Right, so the NotSame check shows that the slider
                // started a new cue.
                Cue unplayed = (Cue)Field(Menus(game), "sfxCue");
                Press(game, Right);

                Assert.True(game.m_save.soundVolume > before);
                float[] volume = (float[])Field(game.audioEngine.GetCategory("Default"), "_volume");
                // The "Default" category volume is soundVolume / 256, so a saved value of 128
                // gives 0.5.
                Assert.Equal(game.m_save.soundVolume / 256f, volume[0]);
                Cue cue = (Cue)Field(Menus(game), "sfxCue");
                Assert.NotSame(unplayed, cue);
                Assert.Equal("VolumeTest", cue.Name);
            }
        }
    }
}
