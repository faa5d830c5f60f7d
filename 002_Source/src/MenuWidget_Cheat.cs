/*
 * Watches one gamepad for a button sequence read from menu XML and, once the whole sequence is
 * entered, asks the game to unlock a difficulty level. The constructor builds the ordered list of
 * expected buttons and picks the action. Update then compares each frame's pad state with the
 * previous frame's, so only fresh presses count. It advances through the list when the expected
 * button is pressed and restarts on a wrong button or on any D-pad input. Draw renders nothing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Xml;

namespace GardaRix
{
    public class MenuWidget_Cheat : IMenuWidget
    {
        /// <summary>
        /// Expected buttons in entry order, stored as the int values of the Buttons enum.
        /// </summary>
        private List<int> cheatCode;
        /// <summary>
        /// Position of the next expected button in cheatCode; 0 means no progress has been made.
        /// </summary>
        private int m_index;
        /// <summary>
        /// Difficulty index passed to UnlockDiff: 0 easy, 1 medium, 2 hard, 3 insane.
        /// </summary>
        private int m_action;
        private GamePadState m_currPadState;
        private GamePadState m_prevPadState;
        private Game1 m_game;

        public MenuWidget_Cheat(XmlNode node, ContentManager content, SpriteBatch spriteBatch, Game game)
        {
            cheatCode = new List<int>();
            
            m_game = game as Game1;

            m_action = 0;

            // Walks from the first "key" element through all its following siblings. Siblings with
            // another element name, and key names other than the eight handled here, add nothing
            // to the sequence.
            XmlNode child = node["key"];
            while (child != null)
            {
                if (child.Name.Equals("key"))
                {
                    if (child.Attributes["name"].Value.Equals("A"))
                    {
                        cheatCode.Add((int) Buttons.A);
                    }
                    else if (child.Attributes["name"].Value.Equals("B"))
                    {
                        cheatCode.Add((int) Buttons.B);
                    }
                    else if (child.Attributes["name"].Value.Equals("X"))
                    {
                        cheatCode.Add((int) Buttons.X);
                    }
                    else if (child.Attributes["name"].Value.Equals("Y"))
                    {
                        cheatCode.Add((int) Buttons.Y);
                    }
                    else if (child.Attributes["name"].Value.Equals("LS"))
                    {
                        cheatCode.Add((int)Buttons.LeftShoulder);
                    }
                    else if (child.Attributes["name"].Value.Equals("RS"))
                    {
                        cheatCode.Add((int)Buttons.RightShoulder);
                    }
                    else if (child.Attributes["name"].Value.Equals("Start"))
                    {
                        cheatCode.Add((int)Buttons.Start);
                    }
                    else if (child.Attributes["name"].Value.Equals("Back"))
                    {
                        cheatCode.Add((int)Buttons.Back);
                    }

                }

                child = child.NextSibling;
            }

            //look for the action node
            child = node["action"];
            // With no action element, or with an unrecognised name, m_action stays 0, so the code
            // unlocks the easy level.
            if (child != null)
            {
                if (child.Attributes["name"].Value.Equals("UnlockEasy"))
                {
                    m_action = 0;
                }
                else if (child.Attributes["name"].Value.Equals("UnlockMedium"))
                {
                    m_action = 1;
                }
                else if (child.Attributes["name"].Value.Equals("UnlockHard"))
                {
                    m_action = 2;
                }
                else if (child.Attributes["name"].Value.Equals("UnlockInsane"))
                {
                    m_action = 3;
                }
            }
        }

        #region IMenuWidget Members

        public void Update(GameTime time)
        {
            m_prevPadState = m_currPadState;
            // The previous state is saved before reading the new one, so a press is detected as a
            // button that was up last frame and is down now.
            m_currPadState = GamePad.GetState(m_game.m_controll_Index);

            //if the d-pad is pressed, restart.  
            if (m_currPadState.IsButtonDown(Buttons.DPadDown)
                || m_currPadState.IsButtonDown(Buttons.DPadUp)
                || m_currPadState.IsButtonDown(Buttons.DPadLeft)
                || m_currPadState.IsButtonDown(Buttons.DPadRight))
            {
                m_index = 0;
            }

            // Example with the code A, B, A: pressing A moves m_index to 1 and pressing B moves it
            // to 2. Pressing X at that point resets it to 0 through the else branch, as does any
            // D-pad direction.
            int[] buttons = cheatCode.ToArray();

            //if the next button in the code is down activate
            if (m_currPadState.IsButtonDown((Buttons)buttons[m_index])
                    && !m_prevPadState.IsButtonDown((Buttons)buttons[m_index]))
            {
                // Because the button must have been up in the previous frame, holding the right
                // button advances the index only once.
                ++m_index;
                // After the last button the action runs and the index restarts, so the same code
                // can be entered again.
                if (m_index >= buttons.Length)
                {
                    //do the action
                    if (m_game.UnlockDiff(m_action))
                    {
                        // The confirmation cue plays only when UnlockDiff reports success; the
                        // index resets either way.
                        m_game.soundBank.PlayCue("MenuOK");
                    }
                    //restart the index
                    m_index = 0;
                }
            }
            else if ((m_currPadState.IsButtonDown(Buttons.Back) && !m_prevPadState.IsButtonDown(Buttons.Back)) ||
                    (m_currPadState.IsButtonDown(Buttons.A) && !m_prevPadState.IsButtonDown(Buttons.A)) ||
                    (m_currPadState.IsButtonDown(Buttons.B) && !m_prevPadState.IsButtonDown(Buttons.B)) ||
                    (m_currPadState.IsButtonDown(Buttons.X) && !m_prevPadState.IsButtonDown(Buttons.X)) ||
                    (m_currPadState.IsButtonDown(Buttons.Y) && !m_prevPadState.IsButtonDown(Buttons.Y)) ||
                    (m_currPadState.IsButtonDown(Buttons.LeftShoulder) && !m_prevPadState.IsButtonDown(Buttons.LeftShoulder)) ||
                    (m_currPadState.IsButtonDown(Buttons.RightShoulder) && !m_prevPadState.IsButtonDown(Buttons.RightShoulder)) ||
                    (m_currPadState.IsButtonDown(Buttons.Start) && !m_prevPadState.IsButtonDown(Buttons.Start)))
            {
                //restart the cheat
                m_index = 0;
            }
        }

        /// <summary>
        /// Nothing is drawn; the widget only listens for input.
        /// </summary>
        public void Draw(GameTime time)
        { }

        #endregion
    }
}
