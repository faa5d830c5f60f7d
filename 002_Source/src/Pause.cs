/*
 * Runs the in-game pause menu with three entries: resume, retry level and exit to main menu.
 * Update reacts to fresh presses on the D-pad, left stick or A button of the active controller. It
 * moves m_selected with wrap-around and plays a cue, and on A it sets Game1 flags for the game to
 * act on. Draw dims the screen with a backing image and draws the entries centred, with the
 * selected one in yellow. The sprite batch is supplied by the caller.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GardaRix
{
    class Pause
    {
        /// <summary>
        /// Vertical pixel position where the menu text block starts.
        /// </summary>
        const int START_POS_Y = 200;
        const int Y_ADJUST = 50;
        const int BACKING_WIDTH = 1600;
        const int BACKING_HEIGHT = 300;

        SpriteBatch m_batch;
        SpriteFont m_font;
        /// <summary>
        /// Captured once in the constructor from the viewport width, so later viewport changes do
        /// not move the menu.
        /// </summary>
        int m_centerX;

        Texture2D m_backing;
        /// <summary>
        /// 0 means resume, 1 retry and 2 exit to menu; the index is kept from one pause to the
        /// next.
        /// </summary>
        public int m_selected = 0;

        Game1 m_game;
        /// <summary>
        /// The previous and current states let Update count only presses that began this frame. The
        /// first call compares against a default state with every button up.
        /// </summary>
        GamePadState m_currPadState, m_prevPadState;


        /// <summary>
        /// the scale of the image
        /// </summary>
        private float m_scale = DEFAULT_SCALE;
        private const float DEFAULT_SCALE = 1.0f;

        /// <summary>
        /// the depth of the sprite where 
        /// 1 is the front
        /// </summary>
        private float m_depth = DEFAULT_DEPTH;
        private const float DEFAULT_DEPTH = 1.0f;

        /// <summary>
        /// Rotation of the sprite
        /// </summary>
        private float m_rotation = DEFAULT_ROTATION;
        private const float DEFAULT_ROTATION = 0;

        /// <summary>
        /// the effect/flip
        /// </summary>
        private SpriteEffects m_effect = new SpriteEffects();

        /// <summary>
        /// The position to draw the sprite 
        /// (relative to its center and where 0 is left)
        /// </summary>
        private Vector2 m_origin = new Vector2(0, 0);


        public Pause(SpriteBatch spriteBatch, Game game)
        {
            m_batch = spriteBatch;
            m_font = game.Content.Load<SpriteFont>("EarsBoldITCBig");
            m_backing = game.Content.Load<Texture2D>(@"Textures\pause");

            m_centerX = game.GraphicsDevice.Viewport.Width / 2;

            m_game = (Game1)game;
        }


        public void Update(GameTime time)
        {
            // Priority is up, then down, then A. A is checked only when no direction was newly
            // pressed, and the else-if chain acts on just one input per call.
            bool up = false, down = false, chosen = false;

            m_prevPadState = m_currPadState;
            m_currPadState = GamePad.GetState(m_game.m_controll_Index);

            // navigate up and down the menu, or choose the selected item
            if (!up)
                up = (m_currPadState.IsButtonDown(Buttons.DPadUp) && m_prevPadState.IsButtonUp(Buttons.DPadUp)) ||
                     (m_currPadState.IsButtonDown(Buttons.LeftThumbstickUp) && m_prevPadState.IsButtonUp(Buttons.LeftThumbstickUp));

            if (!down)
                down = (m_currPadState.IsButtonDown(Buttons.DPadDown) && m_prevPadState.IsButtonUp(Buttons.DPadDown)) ||
                       (m_currPadState.IsButtonDown(Buttons.LeftThumbstickDown) && m_prevPadState.IsButtonUp(Buttons.LeftThumbstickDown));

            if ((!up && !down && !chosen))
                chosen = (m_currPadState.IsButtonDown(Buttons.A) && m_prevPadState.IsButtonUp(Buttons.A));


            // Wraps at both ends: up from 0 goes to 2, down from 2 goes to 0.
            if (up)
            {
                m_selected--;
                if (m_selected < 0)
                    m_selected = 2;     // wrap around to bottom
                m_game.soundBank.PlayCue("MenuSelect");
            }
            else if (down)
            {
                m_selected++;
                if (m_selected > 2)
                    m_selected = 0;     // wrap around to top
                m_game.soundBank.PlayCue("MenuSelect");
            }
            else if (chosen)
            {
                m_game.soundBank.PlayCue("MenuOK");

                // Every choice clears m_paused; retry and exit also raise a flag that Game1 reads.
                switch (m_selected)
                {
                    case 0:
                        m_game.m_paused = false;
                        break;
                    case 1:
                        m_game.m_paused = false;
                        m_game.m_retryLevel = true;
                        break;
                    case 2:
                        m_game.m_paused = false;
                        m_game.m_quitToMenu = true;
                        break;
                }
            }
        }

        public void Draw(GameTime time)
        {
            m_batch.Begin();

            
            // draw the pause backing image
            Rectangle backRectangle = new Rectangle(0, 0, m_game.GraphicsDevice.PresentationParameters.BackBufferWidth, m_game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            // The backing is stretched to the back-buffer size and drawn at 80% opacity, so the
            // paused scene shows through dimmed.
            m_batch.Draw(m_backing, backRectangle, null, Color.White * 0.8f); 


            // Pixel layout: the title sits at 230, and the entries at 350, 390 and 430.
            int y = START_POS_Y;

            Draw("PAUSED", (float)m_centerX, y + 30, new Color(51, 123, 212), 1.5f);
            y += 150;
            Draw("Resume Game", m_centerX, y, (m_selected == 0 ? Color.Yellow : Color.White), 0.75f);
            y += 40;
            Draw("Retry Level", m_centerX, y, (m_selected == 1 ? Color.Yellow : Color.White), 0.75f);
            y += 40;
            Draw("Exit to Main Menu", m_centerX, y, (m_selected == 2 ? Color.Yellow : Color.White), 0.75f);

            m_batch.End();
        }
        /// <summary>
        /// Centres the text on x by moving it left by half its scaled width. For example, a
        /// 200-pixel string at scale 0.75 starts 75 pixels left of x. The zero origin makes the
        /// result the text's top-left corner.
        /// </summary>
        private void Draw(string message, float x, float y, Color colour, float scale)
        {
            x -= m_font.MeasureString(message).X / 2 * scale;
            m_batch.DrawString(m_font, message, new Vector2(x, y), colour, m_rotation, m_origin, scale, m_effect, m_depth);
        }
    }


}
