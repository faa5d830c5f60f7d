/*
 * Runs the mission-complete screen that tallies a level's score and then hands control to the
 * leaderboard. Update moves through a stage machine: Init reads fuel, air and rescued astronauts
 * from the game, SignIn waits on the sign-in guide, and Execute runs one animation step per frame
 * through a swappable delegate. The steps reveal astronauts one by one, drain the fuel and air
 * bars into their scores, and then show the total. Draw reads the same running fields every frame,
 * so whatever the tasks have reached is what appears on screen. Start skips straight to the final
 * figures; a later fresh Start press submits the total.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace GardaRix
{
    /// <summary>
    /// Runs as a game component. The constructor loads the fonts, Initialize creates the
    /// SpriteBatch, and LoadContent loads the textures. Reset prepares the screen to be shown
    /// again.
    /// </summary>
    public class EndScreen : GameObject
    {
        /// <summary>
        /// Signature of the per-frame animation steps. m_task holds the step that runs now, and
        /// m_exitTask holds the step that Task_Delay switches to once its countdown ends.
        /// </summary>
        private delegate void EndScreenTask();
        /// <summary>
        /// Top-level state read by Update. None freezes the screen, Init computes the tally inputs,
        /// Execute runs the animation, and SignIn waits for the system sign-in guide to close.
        /// </summary>
        private enum Stage
        {
            None     = 0,
            Init     = 1,
            Execute  = 2,
            SignIn   = 3
        }

        private const int MISSION_COMPLETE_WIDTH  = 812;
        private const int MISSION_COMPLETE_HEIGHT = 98;

        /// <summary>
        /// Scale passed to every DrawString call. The TOTAL label's position multiplies its
        /// measured width by 1.5 to match this value.
        /// </summary>
        private const float DEFAULT_SCALE		= 1.5f;
        private const float DEFAULT_DEPTH		= 1.0f;
        private const float DEFAULT_ROTATION	= 0.0f;
        /// <summary>
        /// Frame count for Task_Delay. Because it decrements before comparing with zero, a value of
        /// 20 lasts 21 calls.
        /// </summary>
        private const int   DEFAULT_DELAY       = 20;
        private const float HEIGHT_DIVISOR		= 1.5f;
        private const int   SCORE_ASTRO_COLLECTED = 10000;
        private const int   SCORE_FULL_CREW     = 5000;
        public const  int   FUEL_BONUS		    = 5000;
        public const  int   AIR_BONUS		    = 5000;
        /// <summary>
        /// Units removed from the fuel level or air bar width per tally frame. The per-unit score
        /// is multiplied by this value, so the count-up stays in step with the bar.
        /// </summary>
        public const  int   SCORE_SPEED         = 3;
        private const int RED_CIRCLE_ADJUST_Y = 100;
        private const int MISSION_COMPLETE_YPOS = 96;
        /// <summary>
        /// Vertical offsets of the fuel row (70) and the air row (120) below the mission-complete
        /// anchor, each plus a further 100. With an anchor of 96, the rows sit at y = 266 and y =
        /// 316.
        /// </summary>
        private const int FUEL_AIR_BAR_ADJUST1 = 20 + 50;
        private const int FUEL_AIR_BAR_ADJUST2 = 70 + 50;
        private const int FUEL_SCORE_ADJUST = 20;
        private const int BAR_WIDTH = 190;
        private const int BAR_HEIGHT = 22;
        private const int BAR_XPOS = 120;
        private const int BAR_YPOS = 7;
        private const int STAR_OFFSET_Y = 80;
        private const int STAR_OFFSET_X = -200;
        private const int STAR_SIZE_Y = 100;
        private const int STAR_SIZE_X = 100;
        private const int S_STAR_OFFSET_Y = 100;
        private const int S_STAR_OFFSET_X = -180;
        private const int S_STAR_SIZE_Y = 50;
        private const int S_STAR_SIZE_X = 50;

        /// <summary>
        /// Current animation step, called once per Execute frame. Setting it to null ends the
        /// animation; ExecuteTask checks for null before calling.
        /// </summary>
        private EndScreenTask m_task;
        private EndScreenTask m_exitTask;
        private SpriteBatch   m_batch;
        private Texture2D     m_background;
        private Texture2D     m_command;
        private Texture2D     m_redCircle;
        private Texture2D     m_redCircleWithAstronaut;
        private Texture2D     m_fuel;
        private Texture2D     m_fuelBar;
        private Texture2D     m_air;
        private Texture2D     m_airBar;
        private Texture2D     m_goldStar;
        private Texture2D     m_silverStar;
        private Texture2D     m_bronzeStar;
        private Texture2D     m_brickStar;
        private Rectangle     m_dest;
        private Rectangle     m_destMissionComplete;
        private GamePadState  m_currPadState;
        private GamePadState  m_prevPadState;
        private SpriteFont    m_font;
        private SpriteFont    m_font2;
        private Stage         m_stage;        
        /// <summary>
        /// Set while exit is allowed but no frame without a fresh Start press has been seen yet. A
        /// press on such a frame is ignored, and the first frame without one clears this flag.
        /// </summary>
        private bool          m_validate;
        private bool          m_allowExit;
        private bool          m_showTotal;
        /// <summary>
        /// Makes sure the star-award cue plays only once per showing. Reset clears it.
        /// </summary>
        private bool          m_sound_played;
        private int           m_delay;

        //DrawString
        private Game1 m_game;
        private float m_scale;
        private Vector2 m_origin;
        private float m_depth;
        private float m_rotation;
        private SpriteEffects m_effect;

        /// <summary>
        /// Number of filled astronaut circles drawn so far. It counts up toward
        /// m_astronautsCollected during the animation.
        /// </summary>
        private int m_displayAstronaut;
        private int m_astronautsCollected;
        private int m_score_AstronautsCollected;
        private int m_score_Fuel;
        private int m_score_Air;
        /// <summary>
        /// Fuel still to tally, in the ship's own fuel units. The fuel bar is drawn as this value
        /// over MaxFuel.
        /// </summary>
        private float m_fuelLeft;
        private float m_airLeft;
        private int m_fuelScore;
        private int m_airScore;
        /// <summary>
        /// Score added per unit drained during the tally. Integer division can leave it short of
        /// the full amount, so each tally snaps its score to the exact total when the bar runs out.
        /// </summary>
        private int m_fuelScoreAdd;
        private int m_airScoreAdd;
        /// <summary>
        /// Width in pixels of the air bar still to drain. Unlike fuel, the air tally counts in bar
        /// pixels, not in air units.
        /// </summary>
        private int m_sizeAir;
        private int m_total;

        private Cue m_tally_cue;

        public EndScreen( Game game ) : base(game)
        {
            m_validate   = true;
            m_delay      = DEFAULT_DELAY;
            m_task       = Task_Delay;
            m_exitTask   = Task_DisplayAstronaut;
            m_stage = Stage.Init;
            m_game  = (Game1)game;

            m_displayAstronaut = 0;
            m_astronautsCollected = 0;
            m_font  = game.Content.Load<SpriteFont>("EarsBoldITCBig");
            m_font2 = game.Content.Load<SpriteFont>("EarsBoldITC");
            m_scale      = DEFAULT_SCALE;
            m_origin     = new Vector2(0,0);
            m_depth      = DEFAULT_DEPTH;
            m_rotation   = DEFAULT_ROTATION;
            m_effect     = SpriteEffects.None;
            m_showTotal   = false;
            m_allowExit  = false;
            m_dest       = new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);
            // Centred horizontally; for example, a viewport 1280 wide gives X = 640 - 406 = 234.
            // Draw reads only its Y, as the anchor for the astronaut, fuel and air rows.
            m_destMissionComplete = new Rectangle(game.GraphicsDevice.Viewport.Width / 2 - MISSION_COMPLETE_WIDTH/2, MISSION_COMPLETE_YPOS, MISSION_COMPLETE_WIDTH, MISSION_COMPLETE_HEIGHT);
        }

        public override void Initialize()
        {
            base.Initialize();
            m_batch = new SpriteBatch(GraphicsDevice);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            bool exit = false;

            // Init and Execute fall through to the gamepad handling below, so a Start press is
            // handled in the same frame as the stage work. None and SignIn return before it.
            switch (m_stage)
            {
                case EndScreen.Stage.None:
                    {
                        return;
                    }
                // Waits until the sign-in guide is closed. If a gamer is now signed in, the stage
                // goes back to Init to run the normal animated tally.
                case EndScreen.Stage.SignIn:
                    {
                        if (!Guide.IsVisible)
                        {
                            // With still nobody signed in, the total is computed at once with no
                            // animation and no full-crew bonus, and submitted straight to the
                            // leaderboard.
                            if (Gamer.SignedInGamers.Count == 0)
                            {
                                // Fuel counts quadratically and air linearly. For example, at half
                                // fuel the fuel score is 5000 × 0.25 = 1250, while at half air the
                                // air score is 2500.
                                float fuelBonus = ((Game1)base.Game).m_playerShip.m_Fuel / ((Game1)base.Game).m_playerShip.m_MaxFuel;
                                m_fuelScore = (int)(FUEL_BONUS * (fuelBonus * fuelBonus));

                                float airBonus = ((Game1)base.Game).m_playerShip.m_Air / ((Game1)base.Game).m_playerShip.m_MaxAir;
                                m_airScore = (int)(AIR_BONUS * airBonus);

                                m_astronautsCollected = ((Game1)base.Game).m_hud.GetCollectedAstronaught();
                                m_score_AstronautsCollected = SCORE_ASTRO_COLLECTED * m_astronautsCollected;

                                m_total = m_score_AstronautsCollected + m_fuelScore + m_airScore;

                                ((Game1)base.Game).m_hud.m_score = 0;
                                ((Game1)base.Game).m_hud.IncrementScore(m_total);
                                ((Game1)base.Game).ToLeaderBoard();
                            }
                            else
                            {
                                m_stage = Stage.Init;
                            }
                        }
                        return;
                    }

                case Stage.Init:
                    {
                        // Asks for a sign-in for one pane and parks in SignIn. Draw renders
                        // nothing until a gamer is signed in.
                        if( Gamer.SignedInGamers.Count == 0 )
                        {
                            Guide.ShowSignIn(1, false);
                            m_stage = Stage.SignIn;
                            return;
                        }

                        m_displayAstronaut = 0;
                        m_astronautsCollected = ((Game1)base.Game).m_hud.GetCollectedAstronaught();

                        // Resets the running tallies for a fresh showing. The target values
                        // computed below are what the animation counts toward.
                        m_stage = Stage.Execute;
                        m_score_AstronautsCollected = 0;
                        m_score_Air  = 0;
                        m_score_Fuel = 0;

                        m_fuelLeft  = ((Game1)base.Game).m_playerShip.m_Fuel;
                        m_airLeft   = ((Game1)base.Game).m_playerShip.m_Air;

                        float fuelBonus = ((Game1)base.Game).m_playerShip.m_Fuel / ((Game1)base.Game).m_playerShip.m_MaxFuel;
                        m_fuelScore = (int)(FUEL_BONUS * (fuelBonus * fuelBonus));

                        if (m_fuelLeft > 0)
                        {
                            // Spreads the fuel score over the whole units of fuel left. For
                            // example, MaxFuel 100 with 50 left gives a score of 1250 and 1250 /
                            // 50 = 25 per unit. Math.Max guards against dividing by zero when less
                            // than one unit remains.
                            m_fuelScoreAdd = m_fuelScore / Math.Max(1, (int)m_fuelLeft);
                        }
                        else
                        {
                            m_fuelScoreAdd = 0;
                            m_fuelScore    = 0;
                        }

                        float airBonus = ((Game1)base.Game).m_playerShip.m_Air / ((Game1)base.Game).m_playerShip.m_MaxAir;
                        // Rounds to two places before sizing the bar, so the starting width
                        // matches how Draw rounds the bar fraction. For example, 0.6049 rounds to
                        // 0.60, giving 190 × 0.6 = 114 pixels.
                        airBonus = (float)Math.Round(airBonus,2);
                        m_sizeAir      = (int)(BAR_WIDTH * airBonus);
                        // Recomputed without rounding, so the score uses the exact ratio. For
                        // example, 60 of 100 air gives 3000, which is spread over 114 pixels as 26
                        // per pixel.
                        airBonus = ((Game1)base.Game).m_playerShip.m_Air / ((Game1)base.Game).m_playerShip.m_MaxAir;
                        m_airScore = (int)(AIR_BONUS * airBonus);

                        if (m_airLeft > 0)
                        {
                            m_airScoreAdd = m_airScore / Math.Max(1, m_sizeAir);
                        }
                        else
                        {
                            m_airScoreAdd = 0;
                            m_airScore    = 0;
                        }
                    }
                    break;

                case Stage.Execute:
                    {
                        ExecuteTask();
                    }
                    break;
            }

            // Edge detection needs the previous frame's state. A press counts only on the frame
            // when Start goes from up to down.
            m_prevPadState = m_currPadState;
            m_currPadState = GamePad.GetState(((Game1)base.Game).m_controll_Index);

            // Once the total is showing, Start submits. Before that, Start skips the animation.
            if (m_allowExit)
            {
                if (!exit)
                {
                    exit = m_currPadState.IsButtonDown(Buttons.Start) && !m_prevPadState.IsButtonDown(Buttons.Start);
                }
                if (m_validate)
                {
                    if (exit)
                        return;
                    m_validate = false;
                }
                // Clears the HUD score and adds the total so the leaderboard receives this level's
                // score, then switches screens.
                if (exit)
                {
                    ((Game1)base.Game).m_hud.m_score = 0;
                    ((Game1)base.Game).m_hud.IncrementScore(m_total);
                    ((Game1)base.Game).ToLeaderBoard();
                    ((Game1)base.Game).soundBank.PlayCue("MenuOK");
                }
            }
            else
            {
                // Skip path: jumps every tally to its end value, including the full-crew bonus
                // when all astronauts were rescued. Both bars are emptied so Draw shows them
                // drained.
                if (    m_currPadState.IsButtonDown(Buttons.Start)
                     && !m_prevPadState.IsButtonDown(Buttons.Start)  )
                {
                    m_displayAstronaut = m_astronautsCollected;
                    m_score_AstronautsCollected = SCORE_ASTRO_COLLECTED * m_astronautsCollected;
                    if (m_displayAstronaut == ((Game1)base.Game).GetAstronaughtList().Count)
                    {
                        m_score_AstronautsCollected += SCORE_FULL_CREW;
                    }

                    m_fuelLeft         = 0;
                    m_score_Fuel       = m_fuelScore;

                    m_sizeAir          = 0;
                    m_score_Air        = m_airScore;

                    m_showTotal = true;
                    m_allowExit = true;
                    // m_total is computed by Task_ShowTotal on the next Execute frame. Setting
                    // m_allowExit here makes the Start press still held on the next frame count as
                    // no fresh press.
                    m_task = Task_ShowTotal;
                }
            }
        }

        protected override void LoadContent()
        {
            m_background = Game.Content.Load<Texture2D>(@"textures\mission_complete");
            m_command    = Game.Content.Load<Texture2D>(@"textures\continue");
            m_redCircle  = Game.Content.Load<Texture2D>(@"textures\astro_backing");
            m_redCircleWithAstronaut = Game.Content.Load<Texture2D>(@"textures\RedCircleWithAstronaut");
            m_fuel        = Game.Content.Load<Texture2D>(@"textures\fuel_reversed");
            m_fuelBar     = Game.Content.Load<Texture2D>(@"textures\fuel_bar_reversed");
            m_air         = Game.Content.Load<Texture2D>(@"textures\air");
            m_airBar      = Game.Content.Load<Texture2D>(@"textures\air_bar");
            m_brickStar   = Game.Content.Load<Texture2D>(@"textures\hbstar");
            m_goldStar    = Game.Content.Load<Texture2D>(@"textures\goldstar");
            m_silverStar  = Game.Content.Load<Texture2D>(@"textures\silverstar");
            m_bronzeStar  = Game.Content.Load<Texture2D>(@"textures\bronzestar");

            m_tally_cue = ((Game1)Game).soundBank.GetCue("ScoreCount");
        }

        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn while sign-in is pending or nobody is signed in, so the guide has
            // the screen to itself.
            if ((Gamer.SignedInGamers.Count == 0) || (m_stage == Stage.SignIn))
            {
                return;
            }

            m_batch.Begin();
            m_batch.Draw(m_background, m_dest, null, new Color((byte)255, (byte)255, (byte)255, (byte)255));

            // Backing circles run leftward from just left of centre, one per astronaut in the
            // level. After the loop, dest keeps their row's Y for the filled circles and the score
            // text. With an empty list, dest keeps a Y of zero.
            int posx = m_game.GraphicsDevice.Viewport.Width / 2 - m_redCircle.Width;
            Rectangle dest = new Rectangle(0, 0, 0, 0);
            for (int i = 0; i < ((Game1)base.Game).m_AstronaughtList.Count; i++)
            {
                dest = new Rectangle(posx - i * m_redCircle.Width, m_destMissionComplete.Y + RED_CIRCLE_ADJUST_Y, m_redCircle.Width, m_redCircle.Height);
                m_batch.Draw(m_redCircle, dest, null, Color.White);
            }

            dest.X      = posx;
            dest.Width  = m_redCircleWithAstronaut.Width;
            dest.Height = m_redCircleWithAstronaut.Height;

            // Draws the rescued astronauts over the backing circles, leftmost last. dest.X ends
            // one circle width past the last circle drawn.
            for (int i = 0; i < m_displayAstronaut; i++)
            {
                m_batch.Draw(m_redCircleWithAstronaut, dest, null, Color.White);
                dest.X -= dest.Width;
            }

            // Shown once every astronaut has been revealed and all were rescued. Adding dest.Width
            // moves the label back over the last filled circle, and it is raised three quarters of
            // a circle above that row.
            if (    (m_displayAstronaut == ((Game1)base.Game).GetAstronaughtList().Count)
                 && (m_displayAstronaut >= m_astronautsCollected)  )
            {
                Vector2 size = m_font2.MeasureString( "+" + SCORE_FULL_CREW );
                Draw(m_font2, "+" + SCORE_FULL_CREW, (dest.X + dest.Width / 2 - size.X / 2) + dest.Width, dest.Y - (dest.Height * 0.75f), Color.Gold);
            }

            posx = m_game.GraphicsDevice.Viewport.Width / 2 + 32;
            Draw(m_score_AstronautsCollected.ToString(), posx, dest.Y, Color.White);

            posx = m_game.GraphicsDevice.Viewport.Width / 2 - 320;
            dest = new Rectangle(posx, m_destMissionComplete.Y + FUEL_AIR_BAR_ADJUST1 + 100, 320, (int)(m_fuel.Height / HEIGHT_DIVISOR));
            Rectangle barDest = new Rectangle(dest.X + BAR_XPOS, dest.Y + BAR_YPOS, BAR_WIDTH, BAR_HEIGHT);
            // The fuel bar shrinks as m_fuelLeft drains. Rounding to two places keeps the bar
            // width and the cropped texture width in step. The source rectangle crops the texture
            // instead of squashing it.
            float fuel = m_fuelLeft / ((Game1)base.Game).m_playerShip.m_MaxFuel;
            fuel = (float)Math.Round(fuel, 2);
            barDest.Width = (int)(BAR_WIDTH * fuel);
            Rectangle source = new Rectangle(0, 0, (int)(m_fuelBar.Width * fuel), m_fuelBar.Height);
            m_batch.Draw(m_fuelBar, barDest, source, Color.White);

            m_batch.Draw(m_fuel, dest, null, Color.White);

            posx = m_game.GraphicsDevice.Viewport.Width / 2 + 32;
            Draw(m_score_Fuel.ToString(), posx, dest.Y - FUEL_SCORE_ADJUST, Color.White);

            posx = m_game.GraphicsDevice.Viewport.Width / 2 - 320;
            dest = new Rectangle(posx, m_destMissionComplete.Y + FUEL_AIR_BAR_ADJUST2 + 100, 320, (int)(m_air.Height / HEIGHT_DIVISOR));
            barDest = new Rectangle(dest.X + BAR_XPOS, dest.Y + BAR_YPOS, BAR_WIDTH, BAR_HEIGHT);
            // Air is already tracked in bar pixels, so the width is used directly. The fraction is
            // derived back from it only to crop the texture.
            barDest.Width = m_sizeAir;
            float air = m_sizeAir / (float)BAR_WIDTH;
            air = (float)Math.Round(air, 2);
            source = new Rectangle(0, 0, (int)(m_airBar.Width * air), m_airBar.Height);
            m_batch.Draw(m_airBar, barDest, source, Color.White);

            m_batch.Draw(m_air, dest, null, Color.White);

            posx = (m_game.GraphicsDevice.Viewport.Width / 2) + 32;
            Draw(m_score_Air.ToString(), posx, dest.Y - FUEL_SCORE_ADJUST, Color.White);


            if (m_showTotal)
            {
                string message = "TOTAL";
                string scoreString = m_total.ToString();
                int x = m_game.GraphicsDevice.Viewport.Width / 2;
                // The total row sits 96 pixels below the air row. The TOTAL label ends 8 pixels
                // left of centre, and the score reuses the x at which the air score was drawn.
                int y = dest.Y + MISSION_COMPLETE_YPOS;
                Draw(message, x - (m_font.MeasureString(message).X * 1.5f) - 8, y, Color.White);
                Draw(scoreString, posx, y, Color.White);

                // Small star showing the best rating already held for this level. The Get* methods
                // return bit masks, and each one is tested against currentLvl. Only the highest
                // rating held is drawn, and bronze is never shown here.
                dest = new Rectangle(x + S_STAR_OFFSET_X, y + S_STAR_OFFSET_Y, S_STAR_SIZE_X, S_STAR_SIZE_Y);

                if ((((Game1)base.Game).GetLevelBrick() & ((Game1)base.Game).currentLvl) > 0)
                {
                    m_batch.Draw(m_brickStar, dest, null, Color.White);
                }
                else if ((((Game1)base.Game).GetLevelGold() & ((Game1)base.Game).currentLvl) > 0)
                {
                    m_batch.Draw(m_goldStar, dest, null, Color.White);
                }
                else if ((((Game1)base.Game).GetLevelSilver() & ((Game1)base.Game).currentLvl) > 0)
                {
                    m_batch.Draw(m_silverStar, dest, null, Color.White);
                }

                posx = m_game.GraphicsDevice.Viewport.Width / 2 - 320;
                dest = new Rectangle(x + STAR_OFFSET_X, y + STAR_OFFSET_Y, STAR_SIZE_X, STAR_SIZE_Y);

                // Large star for what this run earned. Brick needs the level's bricked score.
                // Below that, rescuing every astronaut earns gold, and otherwise silver. A rating
                // the level already holds is not awarded again; a target or a high-score note is
                // shown instead.
                if (m_total >= ((Game1)base.Game).m_currentLevel.Scores.brickedScore)
                {
                    if ( (((Game1)base.Game).GetLevelBrick() & ((Game1)base.Game).currentLvl) <= 0 )
                    {
                        m_batch.Draw(m_brickStar, dest, null, Color.White);
                        dest.Y += (S_STAR_SIZE_X - m_font2.LineSpacing);
                        Draw(m_font2, "Brick Star", dest.X + (m_game.GraphicsDevice.Viewport.Width * 0.1f), dest.Y, Color.Orange);
                        Draw(m_font2, "Awarded", dest.X + (m_game.GraphicsDevice.Viewport.Width * 0.1f), dest.Y + m_font2.LineSpacing, Color.Orange);

                        if (m_sound_played == false)
                        {
                            m_sound_played = true;
                            ((Game1)base.Game).soundBank.PlayCue("MenuOK");
                        }                        
                    }
                }
                else
                {
                    // All astronauts rescued. If gold is already held, this shows the score still
                    // needed for brick.
                    if (((Game1)base.Game).GetAstronaughtList().Count <= m_astronautsCollected) 
                    {
                        if ((((Game1)base.Game).GetLevelGold() & ((Game1)base.Game).currentLvl) > 0)
                        {
                            Vector2 size = m_font2.MeasureString("Brick Star At");
                            dest.Y += (S_STAR_SIZE_X - m_font2.LineSpacing);
                            Draw(m_font2, "Brick Star At", (m_game.GraphicsDevice.Viewport.Width * 0.5f) - size.X / 2, dest.Y, Color.Gold);

                            size = m_font2.MeasureString(((Game1)base.Game).m_currentLevel.Scores.brickedScore.ToString());
                            Draw(m_font2, ((Game1)base.Game).m_currentLevel.Scores.brickedScore.ToString(), (m_game.GraphicsDevice.Viewport.Width * 0.5f) - size.X / 2, dest.Y + size.Y, Color.Gold);
                        }
                        else
                        {
                            m_batch.Draw(m_goldStar, dest, null, Color.White);
                            dest.Y += (S_STAR_SIZE_X - m_font2.LineSpacing);
                            Draw(m_font2, "Gold Star", dest.X + (m_game.GraphicsDevice.Viewport.Width * 0.1f), dest.Y, Color.Gold);
                            Draw(m_font2, "Awarded", dest.X + (m_game.GraphicsDevice.Viewport.Width * 0.1f), dest.Y + m_font2.LineSpacing, Color.Gold);

                            if (m_sound_played == false)
                            {
                                m_sound_played = true;
                                ((Game1)base.Game).soundBank.PlayCue("MenuOK");
                            }                            
                        }
                    }
                    else
                    {
                        // Silver already held. With gold also held, this shows the brick target.
                        // Otherwise it checks whether the run beats the top leaderboard score.
                        if ((((Game1)base.Game).GetLevelSilver() & ((Game1)base.Game).currentLvl) > 0)
                        {
                            if ((((Game1)base.Game).GetLevelGold() & ((Game1)base.Game).currentLvl) > 0)
                            {
                                Vector2 size = m_font2.MeasureString("Brick Star At");
                                dest.Y += (S_STAR_SIZE_X - m_font2.LineSpacing);
                                Draw(m_font2, "Brick Star At", (m_game.GraphicsDevice.Viewport.Width * 0.5f) - size.X / 2, dest.Y, Color.Gold);

                                size = m_font2.MeasureString(((Game1)base.Game).m_currentLevel.Scores.brickedScore.ToString());
                                Draw(m_font2, ((Game1)base.Game).m_currentLevel.Scores.brickedScore.ToString(), (m_game.GraphicsDevice.Viewport.Width * 0.5f) - size.X / 2, dest.Y + size.Y, Color.Gold);
                            }
                            else
                            {
                                // Takes the first high-score entry whose name differs from the
                                // fixed name tested below as the score to beat. If there is no
                                // such entry, it stays 0 and any total shows the message.
                                float bronzeScore = 0;

                                foreach (ScoreRecord rec in ((Game1)base.Game).m_Leaderboard.LevelData.highScores)
                                {
                                    if (rec.name.Equals("Ixrero") == false)
                                    {
                                        bronzeScore = rec.score;
                                        break;
                                    }
                                }
                                
                                if (m_total >= bronzeScore)
                                {
                                    Vector2 size = m_font2.MeasureString("New High Score");
                                    dest.Y += (S_STAR_SIZE_X - m_font2.LineSpacing);
                                    Draw(m_font2, "New High Score", (m_game.GraphicsDevice.Viewport.Width * 0.5f) - size.X / 2, dest.Y, Color.Silver);
                                }
                            }
                        }
                        else
                        {
                            m_batch.Draw(m_silverStar, dest, null, Color.White);
                            dest.Y += (S_STAR_SIZE_X - m_font2.LineSpacing);
                            Draw(m_font2, "Silver Star", dest.X + (m_game.GraphicsDevice.Viewport.Width * 0.1f), dest.Y, Color.Silver);
                            Draw(m_font2, "Awarded", dest.X + (m_game.GraphicsDevice.Viewport.Width * 0.1f), dest.Y + m_font2.LineSpacing, Color.Silver);

                            if (m_sound_played == false)
                            {
                                m_sound_played = true;
                                ((Game1)base.Game).soundBank.PlayCue("MenuOK");
                            }
                        }
                    }
                }

                // The continue prompt sits centred at 80% of the viewport height and appears only
                // once the total is showing.
                m_batch.Draw(m_command, new Vector2(m_game.GraphicsDevice.Viewport.Width / 2 - (m_command.Width / 2), m_game.GraphicsDevice.Viewport.Height * 0.8f), Color.White);
            }

            m_batch.End();
        }

        /// <summary>
        /// Draws with the large font, using the shared scale, rotation, origin, effect and depth
        /// set in the constructor.
        /// </summary>
        private void Draw(string message, float x, float y, Color colour)
        {
            Draw(m_font, message, x, y, colour);
        }

        private void Draw(SpriteFont font, string message, float x, float y, Color colour)
        {
            m_batch.DrawString(font, message, new Vector2(x, y), colour, m_rotation, m_origin, m_scale, m_effect, m_depth);
        }

        //===Animate Methods
        private void ExecuteTask()
        {
            if (m_task != null)
            {
                m_task();
            }
        }

        /// <summary>
        /// Counts m_delay down once per frame, then hands over to m_exitTask. The caller must set
        /// m_delay and m_exitTask before pointing m_task here.
        /// </summary>
        private void Task_Delay()
        {
            if (--m_delay < 0)
            {
                m_task = m_exitTask;
            }
        }

        /// <summary>
        /// Reveals one astronaut, scores it and plays a cue, then waits DEFAULT_DELAY + 1 frames
        /// before the next. When all are shown, it adds the full-crew bonus if every astronaut in
        /// the level was rescued, then moves to the fuel tally.
        /// </summary>
        private void Task_DisplayAstronaut()
        {
            if( m_displayAstronaut < m_astronautsCollected )
            {
                m_displayAstronaut++;

                m_task = Task_Delay;
                m_exitTask = Task_DisplayAstronaut;
                m_delay = DEFAULT_DELAY;
                m_score_AstronautsCollected += SCORE_ASTRO_COLLECTED;
                ((Game1)base.Game).soundBank.PlayCue("MenuOK");
            }
            else
            {
                m_task = Task_TallyFuel;
                if ( m_displayAstronaut == ((Game1)base.Game).GetAstronaughtList().Count )
                {
                    m_score_AstronautsCollected += SCORE_FULL_CREW;
                }
            }
        }

        /// <summary>
        /// Drains SCORE_SPEED fuel units per frame. For example, with 50 units and 25 per unit, it
        /// adds 75 a frame. After 17 frames the level drops below zero, and the score snaps to the
        /// exact 1250 before the air tally starts.
        /// </summary>
        private void Task_TallyFuel()
        {
            if( m_fuelLeft > 0 )
            {
                ((Game1)base.Game).soundBank.PlayCue("ScoreCount");
                m_fuelLeft -= SCORE_SPEED;
                m_score_Fuel += (m_fuelScoreAdd * SCORE_SPEED);

                if (m_fuelLeft < 0)
                {
                    m_fuelLeft = 0;
                    m_score_Fuel = m_fuelScore;
                    m_task = Task_TallyAir;
                }
            }
            else
            {
                m_fuelLeft = 0;
                m_score_Fuel = m_fuelScore;
                m_task = Task_TallyAir;
            }
        }

        /// <summary>
        /// Drains 3 pixels per frame. For example, 114 pixels reach exactly 0 after 38 frames with
        /// 2964 scored. The next frame takes the else branch, which snaps the score to 3000 and
        /// moves on.
        /// </summary>
        private void Task_TallyAir()
        {
            if (m_sizeAir > 0)
            {
                ((Game1)base.Game).soundBank.PlayCue("ScoreCount");
                m_sizeAir -= SCORE_SPEED;
                m_score_Air += (m_airScoreAdd * SCORE_SPEED);

                if (m_sizeAir < 0)
                {
                    m_sizeAir = 0;
                    m_score_Air = m_airScore;
                    m_task = Task_ShowTotal;
                }
            }
            else
            {
                m_sizeAir = 0;
                m_score_Air = m_airScore;
                m_task = Task_ShowTotal;
            }
        }

        /// <summary>
        /// Sums the tallied parts and enables the total display and exit. Clearing m_task stops the
        /// animation.
        /// </summary>
        private void Task_ShowTotal()
        {
            m_total = m_score_AstronautsCollected + m_score_Fuel + m_score_Air;
            m_showTotal = true;
            m_allowExit = true;
            m_task = null;
        }

        /// <summary>
        /// Returns the screen to its start. Counters such as m_displayAstronaut and the scores are
        /// not reset here, because the Init stage reinitialises them on the next Update.
        /// </summary>
        public override void Reset()
        {
            m_stage = Stage.Init;
            m_allowExit = false;
            m_validate = true;
            m_showTotal = false;
            m_sound_played = false;
            m_delay = DEFAULT_DELAY;
            m_task = Task_Delay;
            m_exitTask = Task_DisplayAstronaut;
        }
    }
}
