/*
 * Shows a full-screen advert that uses one of two images. After LOADINGDELAY seconds it shows a
 * continue prompt and hides itself on a fresh press of A on the game's chosen controller.
 * Initialize creates the batch. LoadContent picks the image from screenCount, or at random when
 * screenCount is -1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace GardaRix
{
    /// <summary>
    /// Screen advertising the full game; it can be dismissed with A after a short delay.
    /// </summary>
    public class SellScreen : GameObject
    {
        const float LOADINGDELAY = 3.0f;
        SpriteBatch m_batch;
        Texture2D m_background2;
        float m_timer = LOADINGDELAY;
        Texture2D m_background;
        Texture2D m_continue;
        Rectangle m_dest;
        GamePadState m_currPadState;
        GamePadState m_prevPadState;
        /// <summary>
        /// At -1 the image is random. Otherwise an even count picks SellScreen_1 and an odd count
        /// picks SellScreen_2.
        /// </summary>
        public static int screenCount = -1;

        public SellScreen(Game game)
            : base(game)
        {
            m_dest = new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);
        }

        public override void Initialize()
        {
            base.Initialize();
            m_batch = new SpriteBatch(GraphicsDevice);
        }

        protected override void LoadContent()
        {
            int type = 0;

            if (screenCount == -1)
            {
                // Next(1, 6) returns 1 to 5. The three odd values give image 2 and the two even
                // values give image 1, so image 2 comes up three times in five.
                type = ((Game1)Game).random.Next(1, 6);
                type = type % 2 == 0 ? 1 : 2;
            }
            else
            {
                type = screenCount % 2 == 0 ? 1 : 2;
            }

            m_background = Game.Content.Load<Texture2D>("textures\\SellScreen_" + type.ToString());
            m_background2 = Game.Content.Load<Texture2D>("textures\\blank");
            m_continue = Game.Content.Load<Texture2D>("textures\\continue_ad");
        }

        #region override methods
        public override void Update(GameTime gameTime)
        {
            if (m_timer <= 0.0f)
            {
                // Pad state is polled only once the delay has run out. The first poll compares
                // against a default state, so A already held at that moment counts as a new press.
                m_prevPadState = m_currPadState;
                m_currPadState = GamePad.GetState(((Game1)Game).m_controll_Index);

                if (m_currPadState.Buttons.A == ButtonState.Pressed)
                {
                    if (m_prevPadState.Buttons.A != ButtonState.Pressed)
                    {
                        // Turning off both flags stops the component's Update and Draw from being
                        // called.
                        Enabled = false;
                        Visible = false;
                    }
                }
            }
            else
            {
                m_timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            m_batch.Begin();

            Rectangle safe = ((Game1)Game).GetTitleSafeArea(0.8f);

            // The blank texture is stretched over the whole viewport behind the advert image.
            m_batch.Draw(m_background2, m_dest, null, new Color(255, 255, 255, 255));
            m_batch.Draw(m_background, safe, null, new Color(255, 255, 255, 255));

            if (m_timer <= 0.0f)
            {
                safe.Y = safe.Y + m_continue.Height / 2;
                // Places the prompt at the right edge of the safe area, inset by 1.2 times its own
                // width. For example, X 128, width 1024 and a prompt 200 wide give 128 + 1024 -
                // 240 = 912.
                safe.X = (int)(safe.X + safe.Width - (m_continue.Width * 1.2f));
                safe.Width = (int)(safe.Width * 0.2f);
                safe.Height = (int)(safe.Height * 0.05f);

                m_batch.Draw(m_continue, new Vector2(safe.X, safe.Y), null, new Color(1f, 1f, 1f, 1.0f));
            }

            m_batch.End();
        }
        #endregion
    }
}
