using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GardaRix
{
    /// <summary>
    /// Stores what state the game is in
    /// </summary>
    public enum GameState
    {
        /// <summary>
        /// An invalid state
        /// </summary>
        None,
        /// <summary>
        /// The game is initialising
        /// </summary>
        Started,
        /// <summary>
        /// The game is at the menu
        /// </summary>
        MainMenu,
        // menu difficulties
        MenuEasy,
        MenuMedium,
        MenuHard,
        MenuInsane,
        MenuOther,
        /// <summary>
        /// The player is playing the game
        /// </summary>
        PlayingGame,
        /// <summary>
        /// The player has reached the end of the level
        /// </summary>
        EndOfLevelScreen,

        /// <summary>
        /// Enum values are numbered by declaration order, so inserting a state anywhere renumbers
        /// every later state's integer value.
        /// </summary>
        Leaderboard,

        HelpMenu,
    }
}
