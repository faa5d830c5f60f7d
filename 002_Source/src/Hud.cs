/*
 * Draws the player's 2D overlay each frame: a fuel bar, then either an air bar after launch or a
 * launch-power bar with a faint marker of the previous launch before it, an optional debug text
 * panel toggled with Tab, and an edge pointer when the ship is far from the camera. Update only
 * polls input, and all layout and state changes happen in Draw. Draw reads the ship and camera
 * from Game1 and carries the previous launch power across frames in old_power and new_old_power.
 * It also sets m_lost_in_space once the ship drifts far enough off screen, and ResetScore clears
 * that flag together with the score and astronaut count.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GardaRix
{
    public class Hud : GameObject
    {
        Texture2D SpriteTexture;
        Texture2D FuelTexture;
        Texture2D PreviousLaunchTexture;
        Texture2D AirTexture;
        Texture2D AirBarTexture;
        Texture2D PowerTexture;
        Texture2D PowerBarTexture;
        Texture2D Astro2Texture;
        Texture2D RocketTexture;
        Texture2D PointerTexture;
        Rectangle TitleSafe;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Running score added to by IncrementScore and cleared by ResetScore; it is shown only in
        /// the debug panel.
        /// </summary>
        public int m_score;
        public int m_astCollected;
        /// <summary>
        /// Total shown after the slash in the debug astronaut counter; ResetScore leaves it
        /// unchanged.
        /// </summary>
        public int m_MaxastCollected;
        /// <summary>
        /// Set by Draw when the off-screen distance passes m_lost_in_space_dist. This class clears
        /// it only in ResetScore.
        /// </summary>
        public bool m_lost_in_space;
        protected float m_lost_in_space_dist = 200f;
        protected bool m_draw_debug;

        /// <summary>
        /// Distance from the camera along each world axis past which the ship counts as off screen
        /// and the edge pointer is drawn.
        /// </summary>
        protected float screenHeight = 1300;
        protected float screenWidth = 2300;

        public float ScreenHeight
        {
            get { return screenHeight; }
            set { screenHeight = value; }
        }

        public float ScreenWidth
        {
            get { return screenWidth; }
            set { screenWidth = value; }
        }

        /// <summary>
        /// Power of the previous launch. new_old_power tracks the live power while the ship waits,
        /// and Draw copies it here on each launched frame, so the pre-launch ghost bar shows the
        /// last power actually used.
        /// </summary>
        public float old_power;
        protected float new_old_power;

        public Hud(Game game)
            : base(game)
        {
        }

        MouseState current_mouse;
        MouseState previous_mouse;
        KeyboardState previous_kbState;
        KeyboardState kbState;

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            UpdateInput(gameTime);
            base.Update(gameTime);
        }

        protected void UpdateInput(GameTime gameTime)
        {
            // Keeping last frame's states lets the Tab test below react once per press rather than
            // every frame the key is held.
            previous_kbState = kbState;
            kbState = Keyboard.GetState();

            previous_mouse = current_mouse;
            current_mouse = Mouse.GetState();

            if (kbState.IsKeyDown(Keys.Tab) && !previous_kbState.IsKeyDown(Keys.Tab))
            {
                m_draw_debug = !m_draw_debug;
            }
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            SpriteTexture = Game.Content.Load<Texture2D>(@"textures\fuel");
            FuelTexture = Game.Content.Load<Texture2D>(@"textures\fuel_bar");
            AirTexture = Game.Content.Load<Texture2D>(@"textures\Air");
            AirBarTexture = Game.Content.Load<Texture2D>(@"textures\Air_bar");
            PowerTexture = Game.Content.Load<Texture2D>(@"textures\Power");
            PowerBarTexture = Game.Content.Load<Texture2D>(@"textures\Power_bar");
            PreviousLaunchTexture = Game.Content.Load<Texture2D>(@"textures\previous_launch");
            Astro2Texture = Game.Content.Load<Texture2D>(@"textures\Astro");
            RocketTexture = Game.Content.Load<Texture2D>(@"textures\HUD_Rocket");
            PointerTexture = Game.Content.Load<Texture2D>(@"textures\HUD_Pointer");
            // Read once at load, so every bar position below is a fraction of this rectangle's
            // width and height.
            TitleSafe = ((Game1)base.Game).GetTitleSafeArea(1.0f);
        }

        public override void Draw(GameTime gameTime)
        {
            IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService));

            GraphicsDevice device = graphicsService.GraphicsDevice;

            // The device render state is copied before sprite drawing and copied back after End,
            // so the 3D drawing that follows is not left with sprite-batch settings.
            DrawUtils.FuckingRenderState state = new DrawUtils.FuckingRenderState();
            DrawUtils.CopyRenderState(state, device.RenderState);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Vector2 FuelStart = new Vector2(TitleSafe.Left, TitleSafe.Top);
            // Rounding to two decimals makes the bars change in steps of one percent.
            float Percent = ((Game1)base.Game).m_playerShip.m_Fuel / ((Game1)base.Game).m_playerShip.m_MaxFuel;
            Percent = (float)Math.Round(Percent, 2);

            // The fill's left edge moves right as fuel drops, so the bar keeps its right end
            // fixed. For example, with a width of 1000 and Percent 0.5, x = 111 + 232.5·0.5 = 227
            // and the width is 116.
            Rectangle dest1 = new Rectangle((int)(TitleSafe.Width * 0.111 + TitleSafe.Width * 0.2325 * (1 - Percent)), (int)(TitleSafe.Height * 0.9255), (int)(TitleSafe.Width * 0.2325 * Percent), (int)(TitleSafe.Height * 0.03));
            Rectangle sourceRectangle1 = new Rectangle(0, 0, (int)(FuelTexture.Width * Percent), FuelTexture.Height);

            spriteBatch.Draw(FuelTexture, dest1, sourceRectangle1, Color.White);

            // The frame is drawn after the fill so that it overlays it.
            Rectangle dest = new Rectangle((int)(TitleSafe.Width * 0.10), (int)(TitleSafe.Height * 0.92), (int)(TitleSafe.Width * 0.40), (int)(TitleSafe.Height * 0.05));

            spriteBatch.Draw(SpriteTexture, dest, Color.White);

            if (((Game1)base.Game).m_playerShip.m_launched)
            {
                // Running on every launched frame, this latches the last pre-launch power into
                // old_power, which the ghost bar uses on the next launch screen.
                old_power = new_old_power;
                Percent = ((Game1)base.Game).m_playerShip.m_Air / ((Game1)base.Game).m_playerShip.m_MaxAir;
                Percent = (float)Math.Round(Percent, 2);
                Rectangle dest2 = new Rectangle((int)(TitleSafe.Width * 0.6565), (int)(TitleSafe.Height * 0.9255), (int)(TitleSafe.Width * 0.2325 * Percent), (int)(TitleSafe.Height * 0.03));
                Rectangle sourceRectangle2 = new Rectangle(0, 0, (int)(FuelTexture.Width * Percent), FuelTexture.Height);

                spriteBatch.Draw(AirBarTexture, dest2, sourceRectangle2, Color.White);

                Rectangle dest3 = new Rectangle((int)(TitleSafe.Width * 0.50), (int)(TitleSafe.Height * 0.92), (int)(TitleSafe.Width * 0.40), (int)(TitleSafe.Height * 0.05));
                spriteBatch.Draw(AirTexture, dest3, Color.White);
            }
            else
            {
                Percent = ((Game1)base.Game).m_playerShip.m_LaunchPower / ((Game1)base.Game).m_playerShip.m_MaxLaunchPower;
                Percent = (float)Math.Round(Percent, 2);

                // Saved for the next launch; it is only copied into old_power once the ship is
                // launched.
                new_old_power = Percent;

                Rectangle previous_launch_dest = new Rectangle((int)(TitleSafe.Width * 0.6565), (int)(TitleSafe.Height * 0.9255), (int)(TitleSafe.Width * 0.2325 * old_power), (int)(TitleSafe.Height * 0.03));
                Rectangle previous_source_destination = new Rectangle(0, 0, (int)(FuelTexture.Width * old_power), FuelTexture.Height);

                // Ghost of the previous launch at 10% opacity, drawn first so the live power bar
                // covers it.
                spriteBatch.Draw(PreviousLaunchTexture, previous_launch_dest, previous_source_destination, Color.White * 0.1f);
                
                Rectangle dest2 = new Rectangle((int)(TitleSafe.Width * 0.6565), (int)(TitleSafe.Height * 0.9255), (int)(TitleSafe.Width * 0.2325 * Percent), (int)(TitleSafe.Height * 0.03));
                Rectangle sourceRectangle2 = new Rectangle(0, 0, (int)(FuelTexture.Width * Percent), FuelTexture.Height);

                spriteBatch.Draw(PowerBarTexture, dest2, sourceRectangle2, Color.White);

                Rectangle dest3 = new Rectangle((int)(TitleSafe.Width * 0.50), (int)(TitleSafe.Height * 0.92), (int)(TitleSafe.Width * 0.40), (int)(TitleSafe.Height * 0.05));
                spriteBatch.Draw(PowerTexture, dest3, Color.White);
            }

            // Each text line is placed at a fixed pixel offset, 30 pixels apart, from the screen's
            // top left rather than the title-safe area.
            if (m_draw_debug)
            {
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("SpriteFont1"), "Score : ", Vector2.Zero, Color.White);
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("SpriteFont1"), m_score.ToString(), new Vector2(150, 0), Color.White);

            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("SpriteFont1"), m_astCollected.ToString() + "/" + m_MaxastCollected, new Vector2(TitleSafe.Width * 0.85f, 0), Color.White);

            dest = new Rectangle((int)(TitleSafe.Width * 0.94), (int)(TitleSafe.Height * 0.00), (int)(TitleSafe.Width * 0.06), (int)(TitleSafe.Height * 0.06));
            spriteBatch.Draw(Astro2Texture, dest, Color.White);

            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("SpriteFont1"), "Velocity : " + ((Game1)Game).m_playerShip.GetVelocity().Length(), new Vector2(0, 30), Color.White);
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("SpriteFont1"), "Force : " + ((Game1)Game).m_playerShip.m_totalForces, new Vector2(0, 60), Color.White);
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("SpriteFont1"), "Top Speed : " + ((Game1)Game).m_playerShip.m_topSpeed, new Vector2(0, 90), Color.White);
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("SpriteFont1"), "Low Speed : " + ((Game1)Game).m_playerShip.m_lowSpeed, new Vector2(0, 120), Color.White);
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("SpriteFont1"), "Heat : " + ((Game1)Game).m_playerShip.m_currentHeat, new Vector2(0, 150), Color.White);
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("SpriteFont1"), "Position : " + ((Game1)Game).m_playerShip.GetPosition(), new Vector2(0, 180), Color.White);
            }
            // Z is dropped so that only the X/Y offset between ship and camera decides whether the
            // ship is off screen.
            Vector3 screenPos = ((Game1)base.Game).cameraPosition;
            screenPos.Z = 0;

            Vector3 direction = ((Game1)base.Game).m_playerShip.GetPosition() - screenPos;

            if (Math.Abs(direction.X) > screenWidth || Math.Abs(direction.Y) > screenHeight)
            {
                if (((Game1)base.Game).m_playerShip.Dead == false)
                {
                    float x = 0;
                    float y = 0;
                    float length = 0;

                    // The axis that exceeds its extent by the larger ratio picks the screen edge.
                    // For example, with dx = 4600 and dy = 1300, the ratios are 2 and 1, so a side
                    // edge is used.
                    if (Math.Abs(direction.X / screenWidth) > Math.Abs(direction.Y / screenHeight))
                    {
                        if (direction.X < 0)
                        {
                            x = 0.1f;
                        }
                        else
                        {
                            x = 0.9f;
                        }

                        // The vertical spot scales by how far past the side the ship is. With the
                        // numbers above, y = 0.5 − 0.38·1/2 = 0.31, so the pointer sits above
                        // centre because world Y up is screen y down.
                        y = 0.5f - 0.38f * (direction.Y / screenHeight) / Math.Abs(direction.X / screenWidth);

                        // Only the part of the distance beyond the visible extent counts. For
                        // example, dx = 4600 and dy = 0 gives 4600·(2300/4600) = 2300.
                        length = direction.Length() * ((Math.Abs(direction.X) - screenWidth) / Math.Abs(direction.X));
                    }
                    else
                    {
                        // Positive world Y means the ship is above the camera, so the pointer goes
                        // near the top at 0.12.
                        if (direction.Y > 0)
                        {
                            y = 0.12f;
                        }
                        else
                        {
                            y = 0.88f;
                        }

                        x = 0.5f + 0.4f * (direction.X / screenWidth) / Math.Abs(direction.Y / screenHeight);

                        length = direction.Length() * ((Math.Abs(direction.Y) - screenHeight) / Math.Abs(direction.Y));
                    }

                    // Normalizing comes after the length is taken, so the Asin below receives a
                    // unit X component in [-1, 1].
                    direction.Normalize();
                    dest = new Rectangle((int)(TitleSafe.Width * x), (int)(TitleSafe.Height * y), (int)(TitleSafe.Width * 0.08), (int)(TitleSafe.Width * 0.08));
                    // For upward directions the angle is asin(x). Otherwise it is π − asin(x), so
                    // straight down gives π. The origin (64, 64) is the pixel the pointer rotates
                    // about.
                    spriteBatch.Draw(PointerTexture, dest, null, Color.White, (float)(Math.Sign(direction.Y) * Math.Asin(direction.X) + (Math.Sign(direction.Y) > 0 ? 0 : Math.PI)), new Vector2(64, 64), SpriteEffects.None, 0);

                    // A small rocket icon, turned to match the ship's Z rotation, is drawn at
                    // nearly the same spot as the pointer.
                    dest = new Rectangle((int)(TitleSafe.Width * (x + 0.002)), (int)(TitleSafe.Height * (y + 0.002)), (int)(TitleSafe.Width * 0.04), (int)(TitleSafe.Width * 0.04));

                    spriteBatch.Draw(RocketTexture, dest, null, Color.White, -((Game1)base.Game).m_playerShip.GetRotation().Z, new Vector2(32, 32), SpriteEffects.None, 0);

                    SpriteFont distanceFont = base.Game.Content.Load<SpriteFont>("EarsBoldITC");
                    // The distance is shown in hundreds of world units with no decimals, so 2300
                    // reads "23". The text is centred on the icon rectangle's left x just below
                    // it.
                    string distanceText = string.Format("{0:F0}", length / 100) ?? "";
                    Vector2 distanceSize = distanceFont.MeasureString(distanceText);

                    spriteBatch.DrawString(distanceFont, distanceText, new Vector2(dest.X - distanceSize.X / 2, dest.Y + dest.Height), Color.White);

                    // The threshold is compared with the raw length, not the displayed value, so
                    // 2300 already exceeds 200.
                    if (length > m_lost_in_space_dist)
                    {
                        m_lost_in_space = true;
                    }
                }
            }

            spriteBatch.End();
            DrawUtils.CopyRenderState(device.RenderState, state);
        }

        public void IncrementScore(int amount)
        {
            m_score += amount;
        }

        public void CollectedAstronaught()
        {
            m_astCollected++;
        }

        public int GetCollectedAstronaught()
        {
            return m_astCollected;
        }

        public void ResetScore()
        {
            // m_MaxastCollected is not reset here, so the counter's total carries over.
            m_score = 0;
            m_astCollected = 0;
            m_lost_in_space = false;
        }

        public override void Reset()
        {
            ResetScore();
        }
    }
}
