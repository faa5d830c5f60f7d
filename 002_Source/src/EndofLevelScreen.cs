/*
 * Shows the mission-complete summary and awards, then credits the bonus score when the player
 * confirms. Each frame, Draw recomputes the mission, astronaut, fuel and air bonuses from the HUD
 * and player ship on Game1. It lays out a two-column grid of award labels with medal icons and
 * prints the total. UpdateInput works out the same sum on its own, adds it to the HUD score and
 * calls Game1.ToLeaderBoard. Because the formula lives in both methods, a change must be made in
 * both to keep the shown total and the credited score equal. LoadContent must run before Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace GardaRix
{
    /// <summary>
    /// This screen is for the end of the level, when the player has gotten score. It will be where we show the leader 
    /// boards.
    /// </summary>
    public  class EndofLevelScreen : GameObject
    {
        /// <summary>
        /// Stretched over the title-safe rectangle as the screen background, and drawn before any
        /// text so the text lies on top.
        /// </summary>
        Texture2D SpriteTexture;
        Texture2D commandTexture;
        /// <summary>
        /// Medal icons: gold is used only for Full Crew, silver only for Perfect Launch, and bronze
        /// for every other award.
        /// </summary>
        Texture2D BronTexture;
        Texture2D SilvTexture;
        Texture2D GoldTexture;
        Texture2D CloseTexture;
        /// <summary>
        /// Every layout position in Draw is a fraction of this rectangle's width and height, so the
        /// screen scales with it.
        /// </summary>
        Rectangle TitleSafe;
        SpriteBatch spriteBatch;

        public int m_score;
        public int m_astCollected;
        public int m_MaxastCollected;
        /// <summary>
        /// The mission bonus is a flat amount. The astronaut bonus is paid per collected astronaut,
        /// the fuel bonus is scaled by the fuel fraction squared, and the air bonus is scaled
        /// linearly by the air fraction.
        /// </summary>
        public int m_missionBonus = 100000;
        public int m_AstroBonus = 100000;
        public int m_FuelBonus = 500000;
        public int m_AirBonus = 250000;

        /// <summary>
        /// Scales the summed bonus in both UpdateInput and Draw. Draw sets it back to 1.0 every
        /// frame before the awards, so UpdateInput uses whatever value the last Draw left.
        /// </summary>
        protected float m_Multiplier = 1.0f;
        /// <summary>
        /// offset_x is the horizontal step between the two award columns, as a fraction of the
        /// title-safe width. offset_image sets the square icon's side as a fraction of the height,
        /// and also how far left of its label the icon sits.
        /// </summary>
        protected float offset_x = 0.3f;
        protected float offset_image = 0.08f;

        public EndofLevelScreen(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // Allows the game component to update itself.
            base.Update(gameTime);
            UpdateInput(gameTime);
        }

        /// <summary>
        /// Enter, Escape, or A, B, X or Y on the controller at Game1.m_controll_Index confirms.
        /// Held state is read rather than a fresh press, so the branch runs on each Update in which
        /// one of these is down.
        /// </summary>
        public void UpdateInput(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();

            if (keyboard.IsKeyDown(Keys.Enter) || keyboard.IsKeyDown(Keys.Escape) ||
                GamePad.GetState(((Game1)Game).m_controll_Index).Buttons.Y == ButtonState.Pressed ||
                GamePad.GetState(((Game1)Game).m_controll_Index).Buttons.X == ButtonState.Pressed ||
                GamePad.GetState(((Game1)Game).m_controll_Index).Buttons.B == ButtonState.Pressed ||
                GamePad.GetState(((Game1)Game).m_controll_Index).Buttons.A == ButtonState.Pressed)
            {
                // Worked example: 2 astronauts, fuel 50 of 100 and air 200 of 250 give 100000 +
                // 200000 + 500000*0.25 + 250000*0.8 = 625000, then times the multiplier 1.0 =
                // 625000.
                int result = m_missionBonus;
                result += m_AstroBonus * ((Game1)Game).m_hud.GetCollectedAstronaught();
                // The fuel fraction is squared, so half a tank earns a quarter of the fuel bonus,
                // while air below is applied linearly.
                float percent = ((Game1)Game).m_playerShip.m_Fuel / ((Game1)Game).m_playerShip.m_MaxFuel;
                // Each term is cast to int on its own, which truncates it; Draw truncates at the
                // same points so its total matches this sum.
                result += (int)(m_FuelBonus * (percent * percent));
                percent = ((Game1)Game).m_playerShip.m_Air / ((Game1)Game).m_playerShip.m_MaxAir;
                result += (int)(m_AirBonus * percent);
                // The multiplier is applied to the whole sum, after which the score is credited
                // and only then is the leaderboard entered.
                result = (int)(result * m_Multiplier);
                ((Game1)Game).m_hud.IncrementScore(result);
                ((Game1)Game).ToLeaderBoard();
            }
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(base.GraphicsDevice);
            SpriteTexture = Game.Content.Load<Texture2D>("textures\\blank");
            commandTexture = Game.Content.Load<Texture2D>(@"textures\continue");
            BronTexture = Game.Content.Load<Texture2D>(@"textures\Bronze");
            SilvTexture = Game.Content.Load<Texture2D>(@"textures\Silver");
            GoldTexture = Game.Content.Load<Texture2D>(@"textures\Gold");
            CloseTexture = Game.Content.Load<Texture2D>(@"textures\CloseCall");
            // Computed at scale 1.0 here; Draw fetches it again every frame anyway.
            TitleSafe = ((Game1)Game).GetTitleSafeArea(1.0f);
        }

        public override void Draw(GameTime gameTime)
        {
            // Fetched fresh each frame rather than relying on the value stored in LoadContent.
            TitleSafe = ((Game1)Game).GetTitleSafeArea(1.0f);
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphics.GraphicsDevice;

            // The device render state is copied before SpriteBatch.Begin and put back after End,
            // so the states SpriteBatch changes are restored for whatever draws next.
            DrawUtils.FuckingRenderState state = new DrawUtils.FuckingRenderState();
            DrawUtils.CopyRenderState(state, device.RenderState);
            spriteBatch.Begin();
            spriteBatch.Draw(SpriteTexture, TitleSafe, Color.White);
            // scoreSum repeats UpdateInput's bonus formula term by term so the displayed TOTAL
            // matches what confirming will add.
            int scoreSum = 0;
            // Fonts are loaded by name on each call; the ContentManager hands back the already
            // loaded asset after the first load.
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITCBig"), "MISSION COMPLETE", new Vector2(0.25f * TitleSafe.Width, 0.12f * TitleSafe.Height), Color.White);
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Mission Complete : " + m_missionBonus, new Vector2(0.2f * TitleSafe.Width, 0.28f * TitleSafe.Height), Color.White);
            scoreSum += m_missionBonus;
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Astronaut Bonus : " + m_AstroBonus * ((Game1)Game).m_hud.GetCollectedAstronaught(), new Vector2(0.2f * TitleSafe.Width, 0.33f * TitleSafe.Height), Color.White);
            scoreSum += m_AstroBonus * ((Game1)Game).m_hud.GetCollectedAstronaught();
            float percent = ((Game1)Game).m_playerShip.m_Fuel / ((Game1)Game).m_playerShip.m_MaxFuel;
            
            // The shown fuel figure is rounded by the F0 format, while scoreSum truncates; for
            // example, 12345.6 shows as 12346 but adds 12345.
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Fuel Bonus : " + string.Format("{0:F0}", m_FuelBonus * (percent * percent)), new Vector2(0.55f * TitleSafe.Width, 0.28f * TitleSafe.Height), Color.White);
            scoreSum += (int)(m_FuelBonus * (percent * percent));
            percent = ((Game1)Game).m_playerShip.m_Air / ((Game1)Game).m_playerShip.m_MaxAir;
            
            // The air figure is also rounded for display and truncated for the sum.
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Air Bonus : " + string.Format("{0:F0}", m_AirBonus * percent), new Vector2(0.55f * TitleSafe.Width, 0.33f * TitleSafe.Height), Color.White);
            scoreSum += (int)(m_AirBonus * percent);

            // Award cursor, as fractions of the title-safe area. Each earned award is drawn at the
            // cursor, which then moves to the next free cell.
            float pos_y = 0.42f;
            float pos_x = 0.28f;
            // Reset every frame before the awards are laid out, so the total starts from an
            // unscaled sum.
            m_Multiplier = 1.0f;

            Rectangle imageRectangle;

            // Full Crew is earned when the collected count reaches the astronaut list size; with
            // an empty list, 0 >= 0 holds and it is always earned.
            if (((Game1)Game).m_hud.GetCollectedAstronaught() >= ((Game1)Game).GetAstronaughtList().Count)
            {
                // The square icon's side is offset_image of the title-safe height. It is placed
                // offset_image of the width left of the label and a quarter of offset_image of the
                // height above it.
                imageRectangle = new Rectangle((int)((pos_x-offset_image) * TitleSafe.Width), (int)((pos_y-offset_image/4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(GoldTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Full Crew", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                // Column stepping: a cursor right of centre goes back to the left column and down
                // 0.08; otherwise it moves right by offset_x. From (0.28, 0.42) it goes to (0.58,
                // 0.42), then (0.28, 0.50), then (0.58, 0.50).
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Awards

            if (((Game1)Game).m_playerShip.m_perfect_launch)
            {
                // Silver medal, shown when the ship recorded a perfect launch.
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(SilvTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Perfect Launch", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Awarded when the ship's recorded top speed reached 1.2 or more.
            if (((Game1)Game).m_playerShip.m_topSpeed >= 1.2f)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Light Speed", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Awarded when at least 80% of the maximum air remains.
            if (((Game1)Game).m_playerShip.m_Air >= ((Game1)Game).m_playerShip.m_MaxAir*0.8f)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Easy Breather", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Awarded when the fuel has run down to zero or below.
            if (((Game1)Game).m_playerShip.m_Fuel <= 0)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Risky Finish", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Awarded when 10% or less of the maximum air remains.
            if (((Game1)Game).m_playerShip.m_Air <= ((Game1)Game).m_playerShip.m_MaxAir * 0.1f)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Lightheaded ", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Awarded when the lowest recorded speed was at most 0.01.
            if (((Game1)Game).m_playerShip.m_lowSpeed <= 0.01f)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Equilibrium ", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Awarded when the ship's visionary flag is set.
            if (((Game1)Game).m_playerShip.m_visionary)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Visionary ", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Chiral Journey needs exactly one turn direction. The empty inner branch skips the
            // case where the ship turned both ways, and Broken Stearing below covers the case of
            // no turns, so at most one of the two appears.
            if (((Game1)Game).m_playerShip.m_turned_left || ((Game1)Game).m_playerShip.m_turned_right)
            {
                if (((Game1)Game).m_playerShip.m_turned_left && ((Game1)Game).m_playerShip.m_turned_right)
                {
                }
                else
                {
                    imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                    spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                    spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Chiral Journey ", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                    if (pos_x > 0.5f)
                    {
                        pos_x -= offset_x;
                        pos_y += 0.08f;
                    }
                    else
                    {
                        pos_x += offset_x;
                    }
                }
            }

            // Awarded only when the ship never turned in either direction.
            if (!((Game1)Game).m_playerShip.m_turned_left && !((Game1)Game).m_playerShip.m_turned_right)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Broken Stearing ", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Awarded when the ship's Z rotation is at least one full turn, 2π, in either
            // direction.
            if (Math.Abs(((Game1)Game).m_playerShip.GetRotation().Z) >= Math.PI * 2)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Wound Up ", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Compares thrusting time with 75% of the air used. With max air 100 and 40 left, 60
            // was used, so thrusting time must be at least 45; if no air was used, the threshold
            // is 0.
            if (((Game1)Game).m_playerShip.m_thrustingTime >= (((Game1)Game).m_playerShip.m_MaxAir-((Game1)Game).m_playerShip.m_Air)*0.75)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Rocketeer ", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Uses the ship's velocity at the moment this frame is drawn, not a recorded peak.
            if (((Game1)Game).m_playerShip.GetVelocity().Length() >= 0.8f)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Speedy Exit ", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Unlike the other awards, this flag is read from the HUD rather than the player ship.
            if (((Game1)Game).m_hud.m_lost_in_space)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Lost In Space ", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Awarded when the ship's hot rocket flag is set.
            if (((Game1)Game).m_playerShip.m_hotRocket)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Hot Rocket ", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // Needs both ship flags to be set.
            if (((Game1)Game).m_playerShip.m_coolRocket && ((Game1)Game).m_playerShip.m_coolRocketCheck)
            {
                imageRectangle = new Rectangle((int)((pos_x - offset_image) * TitleSafe.Width), (int)((pos_y - offset_image / 4) * TitleSafe.Height), (int)(TitleSafe.Height * offset_image), (int)(TitleSafe.Height * offset_image));
                spriteBatch.Draw(BronTexture, imageRectangle, Color.White);
                spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITC"), "Icicle ", new Vector2(pos_x * TitleSafe.Width, pos_y * TitleSafe.Height), Color.White);
                if (pos_x > 0.5f)
                {
                    pos_x -= offset_x;
                    pos_y += 0.08f;
                }
                else
                {
                    pos_x += offset_x;
                }
            }

            // The multiplier is applied to the whole sum and then truncated, in the same way as
            // UpdateInput.
            scoreSum = (int)(scoreSum * m_Multiplier);
            spriteBatch.DrawString(Game.Content.Load<SpriteFont>("EarsBoldITCBig"), "TOTAL: " + scoreSum, new Vector2(0.3f * TitleSafe.Width, 0.82f * TitleSafe.Height), Color.White);
            spriteBatch.End();

            // Note the argument order is reversed from the save above: the device state is the
            // destination here.
            DrawUtils.CopyRenderState(device.RenderState, state);
        }

    }
}
