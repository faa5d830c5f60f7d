/*
 * Supplies the player's name for high-score entry. GetName and Draw use the signed-in gamer's
 * gamertag from Game1, or Unknown when nobody is signed in. Update reports Finished as true on
 * every call without reading input. AutoComplete completes the typed prefix from the LevelRecord
 * given through AddScores.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;


namespace GardaRix
{
    class NameInputter
    {
        const float ROLLOVER_TIME = 0.1f;
        const float PRESS_DOWN_TIME = 0.5f;

        const float BLINK_TIME_ON = 0.5f;
        const float BLINK_TIME_OFF = 0.1f;

        char[] m_name;

        float m_rollTicker;
        bool m_finished = true;
        int m_cursor;

        bool m_blink;
        float m_blinkTicker;

        LevelRecord highScores;

        Microsoft.Xna.Framework.Input.GamePadState m_prevState;
        KeyboardState m_prevKeyState;

        Game m_game;

        public NameInputter(string initialName, Game game)
        {
            m_game = game;

            m_finished = true;

            m_prevState = GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.One);

            // A starting name other than AAAAA puts the cursor on index 4, the last of five
            // characters.
            m_name = initialName.ToCharArray();

            if (!initialName.Equals("AAAAA"))
                m_cursor = 4;

        }

        public void AddScores(LevelRecord scores)
        {
            highScores = scores;
        }

        public bool Finished
        {
            get { return m_finished; }
        }

        public void Update(GameTime gameTime)
        {
            m_finished = true;
            return;
            
        }

        /// <summary>
        /// Finds the first stored score whose name matches m_name at indexes 0 through m_cursor,
        /// then copies that name's characters from there up to index 4. For example, cursor 1 with
        /// AB against a stored ABCDE gives ABCDE. Both names need at least five characters, and
        /// AddScores must have run first.
        /// </summary>
        void AutoComplete()
        {
            bool matches;
            int i;

            foreach (ScoreRecord record in highScores.highScores)
            {
                matches = true;
                for (i = 0; i <= m_cursor; i++)
                {
                    if (record.name[i] != m_name[i])
                    {
                        matches = false;
                        break;
                    }
                }
                if (matches)
                {
                    for (; i < 5; i++)
                    {
                        m_name[i] = record.name[i];
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Falls back to Unknown when Game1 has no signed-in gamer.
        /// </summary>
        public String GetName()
        {
            SignedInGamer gamer = ((Game1)m_game).m_SIgamer;
            if (gamer != null)
            {
                return gamer.Gamertag;
            }
            else
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// A gamertag is drawn in Goldenrod and the Unknown fallback in Bisque, both at pos.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, SpriteFont font, Vector2 pos)
        {
            SignedInGamer gamer = ((Game1)m_game).m_SIgamer;
            if (gamer != null)
            {
                spriteBatch.DrawString(font, gamer.Gamertag, pos, Color.Goldenrod);
            }
            else
            {
                spriteBatch.DrawString(font, "Unknown", pos, Color.Bisque);
            }
             
        }

    }
}
