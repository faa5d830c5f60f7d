/*
 * The player rocket starts out parked on a starting planet. It turns around that planet on
 * left/right input, charges launch power while Space, A or the right trigger is held, and launches
 * when the input is released or the charge is full. In flight it moves under planet and wormhole
 * gravity, burns fuel for thrust, loses air and heats up near planets until it dies, finishes or
 * is reset. Each Update runs in order: the decorative shooting stars, the reset countdown, then
 * either live input and physics or a shrink-into-wormhole animation, and finally moving the
 * exhaust emitter. UpdateCollision sends hits to CollisionResponce, which chooses by the other
 * object's ToString name. LoadContent must run before Update, PauseUpdate or Draw, because the
 * sound cues and model are fetched there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixrero;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace GardaRix
{
    /// <summary>
    /// Every ((Game1)Game) cast below requires the owning Game to be a Game1 instance, which
    /// supplies the particle system, HUD, sound bank, planet and astronaut lists and camera values.
    /// </summary>
    public class SpaceShip : GameObject
    {
        /// <summary>
        /// This is just for us to manage shooting stars
        /// </summary>
        public class ShootingStarData
        {
            public ShootingStarData()
            {
            }

            public Vector3 m_shootStarpos = Vector3.Zero;
            public Vector3 m_shootStarvel = Vector3.Zero;
            /// <summary>
            /// The spawner in Update overwrites this with ShootingStar1, ShootingStar2 or
            /// ShootingStar3, which is the particle emitter name used to draw the star.
            /// </summary>
            public string m_shootStarName = "ShootingStar1";
            /// <summary>
            /// Remaining life in seconds; Update removes the star once this is zero or below.
            /// </summary>
            public float m_shootLifeTimer;

            /// <summary>
            /// Position moves by the full velocity each call, not scaled by elapsed time, so speed
            /// is in units per frame; movement stops once the lifetime goes negative.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                m_shootLifeTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (m_shootLifeTimer >= 0)
                {
                    m_shootStarpos += m_shootStarvel;
                }

            }
        }

        #region Shooting Star constances and variables

        /// <summary>
        /// Used as the width of the random range, not an upper bound added to the minimum:
        /// MINSHOOTTIME + r * MAXSHOOTTIME gives 0 to 20 seconds between stars.
        /// </summary>
        const float MAXSHOOTTIME = 20.0f;
        const float MINSHOOTTIME = 0.0f;

        /// <summary>
        /// Star lifetime is drawn uniformly between these, 3 to 5 seconds.
        /// </summary>
        const float MINSHOOTLIFETIME = 3.0f;
        const float MAXSHOOTLIFETIME = 5.0f;

        /// <summary>
        /// Star speed in units per frame, drawn uniformly between 8 and 15 and applied to a unit
        /// direction.
        /// </summary>
        const float MINSHOOTSPEED = 8.0f;
        const float MAXSHOOTSPEED = 15.0f;

        float m_shootTimer = 0;
        float m_shootLifeTimer = 0;

        Vector3 m_shootStarpos = Vector3.Zero;
        Vector3 m_shootStarvel = Vector3.Zero;
        string m_shootStarName = "ShootingStar";

        /// <summary>
        /// Holds only the most recent emitter spawned for a star; it is replaced every frame for
        /// every live star.
        /// </summary>
        ParticleEmitter m_shooting_star;
        List<ShootingStarData> m_shootingStars = new List<ShootingStarData>();

        #endregion

        /// <summary>
        /// The last exhaust, ignition or blast-off emitter created; once launched, Update keeps it
        /// 25 units behind the nose.
        /// </summary>
        ParticleEmitter m_pe;

        #region Data objects

        /// <summary>
        /// Source for SetupData; only the ShipData constructor assigns it.
        /// </summary>
        Game1.ShipData m_data;
        //most of these values should be loaded from st upon intitialisation and then not touched again
        float m_thrustacc = 0.2f;
        /// <summary>
        /// Drops by m_BurnRate per second of full thrust; a m_MaxFuel of -1 lets thrust run
        /// regardless of fuel.
        /// </summary>
        public float m_Fuel = 100.0f;
        public float m_MaxFuel = 100.0f;
        public float m_Air = 100.0f;
        public float m_MaxAir = 100.0f;
        /// <summary>
        /// Launch speed at full charge; charging adds half of this per second, so a full charge
        /// takes two seconds.
        /// </summary>
        public float m_MaxLaunchPower = 500;
        /// <summary>
        /// Degrees per millisecond: 0.1 turns 100 degrees per second of held input.
        /// </summary>
        public float m_turnSpeed = 0.1f;
        public float m_MaxThrust = 0.25f;
        /// <summary>
        /// Fuel units spent per second of full thrust, scaled down by the trigger amount on a
        /// gamepad.
        /// </summary>
        public float m_BurnRate = 10.0f;
        
        //cooling stuff
        public float m_currentHeat = 0;
        /// <summary>
        /// Heat above this explodes the ship; 20%, 50% and 80% of it choose the burning particle
        /// effect, and Draw tints the ship by heat over this value.
        /// </summary>
        public float m_maxHeat = 100.0f;
        /// <summary>
        /// Heat removed per second in UpdateForces before the planets add theirs.
        /// </summary>
        public float m_cooling = 10.0f;
        public bool m_coolRocket = true;
        #endregion


        public bool m_launched;
        /// <summary>
        /// Set to MAXRESETTIME by Reset, it counts down only while the starting planet is at its
        /// starting scale. Input and physics stay frozen until it reaches exactly zero, and Draw
        /// uses it to slide the ship out from the planet centre.
        /// </summary>
        float m_resetTimer;
        /// <summary>
        /// Counts down from FINNISHTIME after entering the wormhole and drives the shrink;
        /// ToEndLevel fires once when it crosses zero.
        /// </summary>
        public float m_finnishTimer;
        public float FINNISHTIME = 0.7f;
        private const float MAXRESETTIME = 0.25f;

        public Planet m_startingPlanet;
        public Wormhole m_Wormhole;

        bool m_finished;
        bool m_dead = false;

        /// <summary>
        /// Charge built while holding launch input; Launch sets the speed to exactly this value
        /// along the nose.
        /// </summary>
        public float m_LaunchPower;

        public float m_topSpeed;
        /// <summary>
        /// Starts very large so the first launched frame replaces it with the real speed.
        /// </summary>
        public float m_lowSpeed = 1000000.0f;

        //left right check for turning
        public bool m_turned_left;
        /// <summary>
        /// Set only after launch, by d-pad, arrow keys or thumbstick turns; nothing here clears
        /// them.
        /// </summary>
        public bool m_turned_right;

        /// <summary>
        /// Sum of planet force magnitude times elapsed seconds during flight; m_thrustingTime sums
        /// seconds spent thrusting. Both are zeroed by Reset.
        /// </summary>
        public float m_totalForces;
        public float m_thrustingTime;

        /// <summary>
        /// achievements
        /// </summary>
        public bool m_visionary = true;
        /// <summary>
        /// m_visionary is cleared once the velocity direction and the nose differ by more than
        /// about 70.7 degrees (dot below 0.33); m_perfect_launch is cleared by any thrust after
        /// launch.
        /// </summary>
        public bool m_perfect_launch = true;

        // particle effect for the cooking doom of the rocket - so we can stop it and cool down
        public bool m_hotRocket;
        /// <summary>
        /// m_hotRocket is set above 80% heat and m_coolRocketCheck whenever heat is non-zero in
        /// flight; neither is cleared here.
        /// </summary>
        public bool m_coolRocketCheck;

        int debug_count;

        //controls
        MouseState current_mouse;
        /// <summary>
        /// Current and previous states are kept so release edges can be detected; they shift only
        /// on frames where UpdateInput runs.
        /// </summary>
        MouseState previous_mouse;
        KeyboardState previous_kbState;
        KeyboardState kbState;      
        GamePadState gpState;
        GamePadState previous_gpState;

        public bool Dead { get { return m_dead; } }
        public bool Finished { get { return m_finished; } }

        #region Sound
        /// <summary>
        /// Single cues fetched in LoadContent and paused or resumed rather than recreated, so they
        /// must be non-null before any Update or PauseUpdate.
        /// </summary>
        Cue m_engineSound;
        Cue m_launchSound;
        #endregion

        /// <summary>
        /// Set whenever no launch input is held; during pre-launch charging it lets the tutorial be
        /// stopped.
        /// </summary>
        protected bool m_canStopTut;

        /// <summary>
        /// Reset clears this and only a frame with all launch inputs released sets it again, so a
        /// press held across a reset neither charges nor launches.
        /// </summary>
        public bool m_canlaunch;

        /// <summary>
        /// Builds a fixed layout, with a starting planet at (0,-500) and a wormhole at (-600,600),
        /// and registers both as game components. It does not call SetupData, so the ship data
        /// fields keep their defaults.
        /// </summary>
        public SpaceShip(Game game)
            : base(game)
        {

            m_radius = 50;

            m_startingPlanet = new Planet(game);
            m_startingPlanet.SetPosition(new Vector3(0, -500, 0));
            m_startingPlanet.m_startingPlanet = true;
            Game.Components.Add(m_startingPlanet);

            m_Wormhole = new Wormhole(game);
            m_Wormhole.SetPosition(new Vector3(-600, 600, 0));
            Game.Components.Add(m_Wormhole);

            m_dead = false;
            Visible = true;

        }

        /// <summary>
        /// Builds the starting planet and wormhole from the level data and registers them. The
        /// wormhole starts disabled until enough astronauts are collected, and the first shooting
        /// star is scheduled 0 to 20 seconds out.
        /// </summary>
        public SpaceShip(Game game, Game1.ShipData data)
            : base(game)
        {

            m_data = data;

            m_startingPlanet = new Planet(game, data.start);
            m_startingPlanet.m_startingPlanet = true;
            Game.Components.Add(m_startingPlanet);

            m_Wormhole = new Wormhole(game, data.end);
            Game.Components.Add(m_Wormhole);
            m_Wormhole.Enabled = false;

            SetupData();

            //set a random start position for the star spawn when we play
            System.Random random = new System.Random();
            m_shootTimer =(float)(MINSHOOTTIME + random.NextDouble() * MAXSHOOTTIME);


        }

        /// <summary>
        /// Copies level data into the live fields. Reset calls it after writing hard-coded fuel and
        /// launch values, so the data values take precedence over those.
        /// </summary>
        protected void SetupData()
        {
            SetScale(m_data.scale);
            // Collision radius grows with scale: scale 1.5 gives 60.
            m_radius = 40.0f * m_data.scale;
            m_thrustacc = m_data.thrust;
            SetPosition(m_data.position);
            SetRotation(m_data.rotation);
            m_turnSpeed = m_data.turningSpeed;
            m_MaxThrust = m_data.maxThrust;
            m_BurnRate = m_data.burnRate;
            m_Fuel = m_data.startingFuel;
            m_MaxFuel = m_data.maxFuel;
            m_MaxLaunchPower = m_data.maxLaunch;
            m_MaxAir = m_data.maxAir;
            // Air always starts full at the data's maximum.
            m_Air = m_data.maxAir;
            m_maxHeat= m_data.maxHeat;
            m_perfect_launch = true;
            // Read by LoadContent to load the model, so it must be set before content loads.
            m_model_name = m_data.modelName;
            m_cooling = m_data.cooling;

            m_dead = false;
            Visible = true;
        }


        /// <summary>
        /// Name other objects can match on, in the same way that CollisionResponce here matches
        /// "Astronaught" and "Wormhole".
        /// </summary>
        public override string ToString()
        {
            return "Player Ship";
        }

        public override void Initialize()
        {

            base.Initialize();

            // Starts with no live shooting stars.
            m_shootingStars.Clear();

        }

        /// <summary>
        /// Pauses both cues if they are playing; gameTime is not read, which is why Reset can pass
        /// a fresh GameTime.
        /// </summary>
        public void PauseUpdate(GameTime gameTime)
        {
            if (m_engineSound.IsPlaying == true)
                m_engineSound.Pause();
            if (m_launchSound.IsPlaying == true)
                m_launchSound.Pause();

        }

        public override void Update(GameTime gameTime)
        {
            #region Shooting Star

            // Timers run even while paused, dead or finished, since this block sits outside every
            // state check.
            m_shootTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            m_shootLifeTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            //Update the shooting star
            for (int i= 0; i < m_shootingStars.Count; i++)
            {
                // Each live star moves, then a new emitter is added at its position every frame,
                // which leaves a trail of particles behind it.
                m_shootingStars[i].Update(gameTime);
                m_shooting_star = ((Game1)this.Game).m_particleSystem.AddEmitter(m_shootingStars[i].m_shootStarName);    
                m_shooting_star.SetPos(m_shootingStars[i].m_shootStarpos);               
            }
            //Clean up dead shooting stars
            try
            {
                // Iterates over a snapshot so that Remove does not disturb the enumeration.
                foreach (ShootingStarData data in m_shootingStars.ToArray())
                {
                    if (data.m_shootLifeTimer <= 0)
                    {

                        m_shootingStars.Remove(data);
                    }
                }
            }
            catch
            {}
            //Make a new Shooting star
            if (m_shootTimer < 0)
            {
                // start a new shooting star
                System.Random random = new System.Random();
                // Only one star can spawn per frame, when the spawn timer goes negative.
                ShootingStarData star = new ShootingStarData();
                // Reschedules the next star: for r = 0.5 this is 10 seconds.
                m_shootTimer = (float)(MINSHOOTTIME + random.NextDouble() * MAXSHOOTTIME);
                // Lifetime between 3 and 5 seconds: r = 0.5 gives 4.
                star.m_shootLifeTimer = (float)(MINSHOOTLIFETIME + random.NextDouble() * (MAXSHOOTLIFETIME - MINSHOOTLIFETIME));
                // Random x and y each in -1..1 with z = 0, normalized into a unit direction before
                // the speed is applied.
                star.m_shootStarvel = (new Vector3((float)(random.NextDouble() - 0.5) * 2, (float)(random.NextDouble() - 0.5) * 2, 0));
                star.m_shootStarvel.Normalize();
                // Spawns anywhere within plus or minus a screen width and height of the origin:
                // with a width of 1280 and r = 0.75, x = 0.5 * 1280 = 640.
                star.m_shootStarpos= new Vector3((float)((random.NextDouble()-0.5)*2) * ((Game1)this.Game).m_hud.ScreenWidth, (float)((random.NextDouble()-0.5)*2) * ((Game1)this.Game).m_hud.ScreenHeight, 0);
                // Speed from 8 to 15 units per frame: r = 0.5 gives 11.5.
                star.m_shootStarvel *= (float)(MINSHOOTSPEED + random.NextDouble() * (MAXSHOOTSPEED - MINSHOOTSPEED));
                // Next(3) returns 0, 1 or 2, so the name is ShootingStar1, ShootingStar2 or
                // ShootingStar3.
                star.m_shootStarName = "ShootingStar" +( random.Next(3) + 1);
                m_shootingStars.Add(star);
            }
            #endregion


            //update the reset timer is it is still going
            if (m_resetTimer > 0 && m_startingPlanet.GetScale() == m_startingPlanet.m_startingScale)
            {
                // Waits for the starting planet to reach its starting scale, so the ship does not
                // appear before the planet has finished scaling.
                m_resetTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Clamped to exactly zero because the branch below and Draw compare with equality.
                if (m_resetTimer < 0)
                    m_resetTimer = 0;
            }

            // Live play only once the reset countdown is over.
            if (!m_finished && !m_dead && m_resetTimer == 0)
            {
                // The !Enabled test means the activation sound plays once, on the frame the
                // astronaut count first reaches the target.
                if (((Game1)Game).m_hud.m_astCollected >= ((Game1)Game).m_hud.m_MaxastCollected && !m_Wormhole.Enabled)
                {
                    m_Wormhole.Enabled = true;
                    ((Game1)this.Game).soundBank.PlayCue("WarpgateActivate");
                }

                // Input changes rotation and velocity first, then the base update runs, then
                // position moves by velocity times elapsed milliseconds: (0,0.3,0) over 16.7 ms
                // moves about 5 units.
                UpdateInput(gameTime);
                base.Update(gameTime);

                m_position += m_vel * (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                if (m_launched)
                {
                    // Gravity, heat and cooling are applied only after launch; before that the
                    // ship stays on the planet.
                    UpdateForces(gameTime);

                    // add a rotation - I don't know why their isn't one already
                    m_rot.Y += (float)gameTime.ElapsedGameTime.TotalMilliseconds * MathHelper.ToRadians(0.2f);

                    //lose air over time
                    m_Air -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    //oxygen check
                    if (m_Air < 0)
                    {
                        // Air drops one unit per second of flight, so 100 air lasts 100 seconds.
                        Explode();
                    }

                    // Tracks the highest and lowest flight speeds for later use.
                    if (m_topSpeed < m_vel.Length())
                    {
                        m_topSpeed = m_vel.Length();
                    }
                    if (m_lowSpeed > m_vel.Length())
                    {
                        m_lowSpeed = m_vel.Length();
                    }

                    if (m_visionary)
                    {
                        // Nose direction is (0,1,0) rotated by m_rot.Z, matching the thrust
                        // direction used in UpdateInput.
                        Matrix transform = Matrix.CreateTranslation( new Vector3( 0, 1.0f, 0 ) ) * 
                            Matrix.CreateRotationZ( m_rot.Z );

                        Vector3 dir = transform.Translation;
                        dir.Normalize();
                        Vector3 vel = m_vel;
                        vel.Normalize();
                        float check = Vector3.Dot(dir, vel);

                        if( check < 0.33f )
                        {
                            // Once cleared it stays false until SetupData or Reset restores it.
                            m_visionary = false;
                        }
                    }

                    //heat check
                    if (m_currentHeat > m_maxHeat)
                    {
                        // Overheating explodes the ship; it does not cool back down from above the
                        // limit.
                        Explode();
                    }
                    else
                    {
                        // Thresholds are checked from the highest down, so only one burning effect
                        // is added per frame: with max 100 and heat 60, Burning2 is chosen.
                        if (m_currentHeat > m_maxHeat * 0.8f)
                        {
                            ParticleEmitter m_pe_hot = ((Game1)Game).m_particleSystem.AddEmitter("Burning3");
                            m_pe_hot.SetPos(m_position);
                            m_hotRocket = true;
                            m_coolRocket = false;
                        }
                        else if (m_currentHeat > m_maxHeat * 0.5f)
                        {
                            ParticleEmitter m_pe_hot = ((Game1)Game).m_particleSystem.AddEmitter("Burning2");
                            m_pe_hot.SetPos(m_position);
                            m_coolRocket = false;
                        }
                        else if (m_currentHeat > m_maxHeat * 0.2f)
                        {
                            ParticleEmitter m_pe_hot = ((Game1)Game).m_particleSystem.AddEmitter("Burning1");
                            m_pe_hot.SetPos(m_position);
                            m_coolRocket = false;
                        }

                        // Set on any heat at all, even below the 20% effect threshold.
                        if(m_currentHeat != 0.0f)
                        m_coolRocketCheck = true;
                    }
                }

            }
            else if (m_finished == true)
            {
                // The previous value is kept so the end-of-level call can detect the zero
                // crossing.
                float previousTimer = m_finnishTimer;
                m_finnishTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Scale fraction: with FINNISHTIME 0.7, after 0.35 seconds the ship is at half
                // size; it is clamped at zero.
                float timer = m_finnishTimer / FINNISHTIME;

                if (timer < 0)
                    timer = 0;

                m_scale = new Vector3(timer, timer, timer);


                // Moves a tenth of the remaining distance to the wormhole each frame, an easing
                // that depends on frame rate rather than time.
                m_position += (m_Wormhole.GetPosition() - m_position) / 10;
                // Spins at 10 radians per second while being pulled in.
                m_rot.Z -= (float)(gameTime.ElapsedGameTime.TotalSeconds * 10);

                // Fires only on the frame the timer passes from positive to zero or below, so
                // ToEndLevel runs once.
                if (m_finnishTimer <= 0 && previousTimer > 0)
                {
                    ((Game1)Game).ToEndLevel();
                }


            }

            #region visual effects

            // Keeps the last exhaust emitter 25 units behind the nose once in flight; before
            // launch it is left where it was placed.
            if (m_pe != null)
            {
                Vector3 direction = Vector3.Transform(new Vector3(0, 1.0f, 0), Matrix.CreateRotationZ(m_rot.Z));

                direction.Normalize();

                Vector3 vel = m_vel;
                vel.Normalize();

                if (m_launched == true)
                {
                    m_pe.SetPos(m_position + -direction * 25.0f);
                }

            }

            #endregion

        }

        /// <summary>
        /// Called only after launch. The wormhole, once enabled, pulls with inverse-square falloff:
        /// at 100 units away the force is gravity divided by 10000, times elapsed seconds.
        /// </summary>
        protected void UpdateForces(GameTime gameTime)
        {

            if (m_Wormhole.Enabled == true)
            {
                Vector3 direction = m_Wormhole.GetPosition() - m_position;
                float dist = direction.LengthSquared();
                direction.Normalize();
                m_vel += direction * 1 / dist * m_Wormhole.GetGravity() * (float)gameTime.ElapsedGameTime.TotalSeconds;

            }

            List<Planet> planets = ((Game1)Game).GetPlanetList();

            //cooling
            m_currentHeat -= (float)(m_cooling * gameTime.ElapsedGameTime.TotalSeconds);
            // Cooling cannot push heat below zero.
            if (m_currentHeat < 0)
                m_currentHeat = 0;

            // Every planet adds its force to the velocity scaled by elapsed seconds, while its
            // heat is added per frame as GetHeat returns it.
            for (int i = 0; i < planets.Count; i++)
            {

                Vector3 f = planets[i].GetForce(m_position);

                m_vel += f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                
                //a heat achievement
                m_totalForces += f.Length() * (float)gameTime.ElapsedGameTime.TotalSeconds;


                m_currentHeat += planets[i].GetHeat(m_position);
            }


        }

        /// <summary>
        /// Skipped entirely during speed-up, death or finish, so the stored previous states stop
        /// updating in those frames.
        /// </summary>
        protected void UpdateInput(GameTime gameTime)
        {
            if (!((Game1)Game).speedUp && !m_dead && !m_finished)
            {
                previous_kbState = kbState;
                kbState = Keyboard.GetState();

                previous_mouse = current_mouse;
                current_mouse = Mouse.GetState();

                previous_gpState = gpState;



                // Reads the gamepad chosen by the game's controller index.
                gpState = GamePad.GetState(((Game1)Game).m_controll_Index);


                // Right turns lower m_rot.Z: at 0.1 degrees per ms a 16 ms frame turns 1.6
                // degrees.
                if (kbState.IsKeyDown(Keys.Right) || gpState.DPad.Right == ButtonState.Pressed)
                {

                    m_rot.Z -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * MathHelper.ToRadians(m_turnSpeed);

                    // Before launch, turning moves the ship around the starting planet: the angle
                    // stays within -π..π and the planet's rotation is synced to it.
                    if (m_launched == false)
                    {
                        // check to see if we need to stop the tutorial
                        ((Game1)Game).StopTutorial();

                        if (m_rot.Z < -MathHelper.Pi)
                        {
                            // Adds a full turn when the angle drops below -π: -3.2 becomes π +
                            // (-3.2 + π), about 3.083.
                            m_rot.Z = MathHelper.Pi + (m_rot.Z + MathHelper.Pi);
                        }

                        m_startingPlanet.SetRotation(m_rot.Z);
                    }
                    else
                    {
                        // After launch, turning just records the direction for later use.
                        m_turned_right = true;
                    }

                }
                else if (kbState.IsKeyDown(Keys.Left) || gpState.DPad.Left == ButtonState.Pressed)
                {

                    m_rot.Z += (float)gameTime.ElapsedGameTime.TotalMilliseconds * MathHelper.ToRadians(m_turnSpeed);

                    if (m_launched == false)
                    {
                        // check to see if we need to stop the tutorial
                        ((Game1)Game).StopTutorial();

                        if (m_rot.Z > MathHelper.Pi)
                        {
                            // Subtracts a full turn when the angle rises above π, mirroring the
                            // right-turn wrap.
                            m_rot.Z = -MathHelper.Pi + (m_rot.Z - MathHelper.Pi);
                        }

                        m_startingPlanet.SetRotation(m_rot.Z);

                    }
                    else
                    {
                        m_turned_left = true;
                    }

                }
                else
                {
                    // Kept so a thumbstick turn can be classified as left or right after launch.
                    float oldDirection = m_rot.Z;

                    // The 0.05 dead zone ignores stick drift; full tilt turns at the same rate as
                    // the d-pad, and a positive X turns right like the Right key.
                    if (Math.Abs(gpState.ThumbSticks.Left.X) > 0.05f)
                    {
                        // check to see if we need to stop the tutorial
                        ((Game1)Game).StopTutorial();

                        m_rot.Z -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * MathHelper.ToRadians(m_turnSpeed) * gpState.ThumbSticks.Left.X;
                    }

                    // Before launch the wrap and planet sync run every frame without keys, even
                    // with no stick input.
                    if (m_launched == false)
                    {
                        if (m_rot.Z < -MathHelper.Pi)
                        {
                            m_rot.Z = MathHelper.Pi + (m_rot.Z + MathHelper.Pi);
                        }
                        else if (m_rot.Z > MathHelper.Pi)
                        {
                            m_rot.Z = -MathHelper.Pi + (m_rot.Z - MathHelper.Pi);
                        }
                        m_startingPlanet.SetRotation(m_rot.Z);
                    }
                    else if (oldDirection != m_rot.Z)
                    {
                        // A falling angle counts as a right turn and a rising angle as a left
                        // turn, matching the key branches.
                        if (oldDirection > m_rot.Z)
                        {
                            m_turned_right = true;
                        }
                        if (oldDirection < m_rot.Z)
                        {
                            m_turned_left = true;
                        }
                    }
                }

                //launch when the button or trigger is released
                if ((kbState.IsKeyDown(Keys.Space) == false && previous_kbState.IsKeyDown(Keys.Space) == true)
                    || (gpState.Buttons.A == ButtonState.Released && previous_gpState.Buttons.A == ButtonState.Pressed)
                    || (gpState.Triggers.Right == 0.0f && previous_gpState.Triggers.Right > 0.0f))
                {
                    // Launch happens on the release edge of Space, A or the right trigger, and
                    // only when m_canlaunch shows the input began after the last reset.
                    if (m_canlaunch)
                        Launch();
                }

                // Held launch input means thrust after launch or charging before launch.
                if (kbState.IsKeyDown(Keys.Space) == true || gpState.Triggers.Right > 0.0f || gpState.Buttons.A == ButtonState.Pressed)
                {
                    if (m_launched == true)
                    {
                        // Fuel can go below zero for one frame; the next held frame with no fuel
                        // pauses the engine and sets it to zero.
                        if (m_Fuel > 0 || m_MaxFuel == -1)
                        {
                            if (m_engineSound.IsPlaying == false)
                                m_engineSound.Play();
                            if (m_engineSound.IsPaused == true)
                                m_engineSound.Resume();

                            // Any thrust after launch loses the perfect-launch flag.
                            m_perfect_launch = false;

                            //create the direction vector for the rocket
                            Vector3 direction = Vector3.Transform(new Vector3(0, 1.0f, 0), Matrix.CreateRotationZ(m_rot.Z));

                            direction.Normalize();
                            // A new Boost emitter is added every thrusting frame, 30 units behind
                            // the nose.
                            m_pe = ((Game1)Game).m_particleSystem.AddEmitter("Boost");
                            m_pe.SetPos(m_position + -direction * 30.0f);


                            // Keyboard Space or the A button give full thrust; otherwise only the
                            // trigger is held and thrust is scaled by how far it is pulled.
                            if(kbState.IsKeyDown(Keys.Space) == true || gpState.Buttons.A == ButtonState.Pressed)
                            {
                                m_Fuel -= m_BurnRate * (float)gameTime.ElapsedGameTime.TotalSeconds;

                                m_vel += direction * m_thrustacc * (float)gameTime.ElapsedGameTime.TotalSeconds;

                                // Exhaust speed depends on velocity along the nose: a dot of 1
                                // gives 7.5 * |0.5 - 1.5| = 7.5.
                                m_pe.VelocityScale = 7.5f * Math.Abs(Vector3.Dot(direction, m_vel) / 2 - 1.5f);

                                // Adding π points the exhaust out of the tail.
                                m_pe.EmitterRotation = new Vector3(0, 0, m_rot.Z + MathHelper.Pi);


                                m_engineSound.SetVariable("Pitch", 100.0f);

                            }
                            else
                            {
                                // A half-pulled trigger burns half the fuel and gives half the
                                // thrust of a full press.
                                m_Fuel -= m_BurnRate * (float)gameTime.ElapsedGameTime.TotalSeconds * gpState.Triggers.Right;

                                m_vel += direction * m_thrustacc * (float)gameTime.ElapsedGameTime.TotalSeconds * gpState.Triggers.Right;
                                m_pe.VelocityScale = (gpState.Triggers.Right + 0.5f) * 5.0f * Math.Abs(Vector3.Dot(direction, m_vel) / 2 - 1.5f);
                                m_pe.EmitterRotation = new Vector3(0, 0, m_rot.Z + MathHelper.Pi);
                                m_engineSound.SetVariable("Pitch", 100.0f * gpState.Triggers.Right);
                            }


                            // Counts thrust time whether it comes from full or trigger-scaled
                            // input.
                            m_thrustingTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }
                        else
                        {
                            if (m_engineSound.IsPlaying == true)
                                m_engineSound.Pause();

                            m_Fuel = 0;
                        }

                    }
                    else
                    {
                        //pre launch charging

                        if(m_LaunchPower != 0.0f || previous_gpState.Buttons.A != ButtonState.Pressed)
                        {
                            // Once any launch input has been released since reset, charging stops
                            // the tutorial.
                            if (m_canStopTut == true)
                                ((Game1)Game).StopTutorial();

                            if (m_canlaunch )
                            {
                                if (m_launchSound.IsPlaying == false)
                                    m_launchSound.Play();

                                if (m_launchSound.IsPaused == true)
                                    m_launchSound.Resume();

                                // Pitch is the charge as a percentage of the maximum.
                                m_launchSound.SetVariable("Pitch", ((m_LaunchPower / m_MaxLaunchPower) *100.0f));

                                // Fills at half the maximum per second: with a maximum of 500 that
                                // is 250 per second, full in two seconds.
                                m_LaunchPower += m_MaxLaunchPower / 2 * (float)gameTime.ElapsedGameTime.TotalSeconds;


                                //launch has hit max power
                                if (m_LaunchPower > m_MaxLaunchPower)
                                {
                                    // Launches automatically once the charge passes its maximum;
                                    // Launch ignores any later calls.
                                    Launch();
                                }


                                // visual effect
                                Vector3 direction = Vector3.Transform(new Vector3(0, 1.0f, 0), Matrix.CreateRotationZ(m_rot.Z));

                                direction.Normalize();

                                // The translation of this product is the ship's stored position
                                // rotated by m_rot.Z about the planet centre, which is where Draw
                                // shows the ship before launch.
                                Matrix trans = Matrix.CreateTranslation(m_position - m_startingPlanet.GetPosition()) * Matrix.CreateRotationZ(m_rot.Z) * Matrix.CreateTranslation(m_startingPlanet.GetPosition() - m_position) * Matrix.CreateTranslation(m_position);

                                m_pe = ((Game1)Game).m_particleSystem.AddEmitter("Ignition");
                                // Ignition particles start 45 units behind the rotated ship and
                                // move backwards at 100 units.
                                m_pe.SetPos(trans.Translation + -direction * 45.0f);
                                m_pe.SetVelocity(-direction * 100);
                            }
                        }
                    }
                }
                else
                {
                    // With no launch input held, the engine pauses and both flags are armed for
                    // the next press.
                    if(m_engineSound.IsPlaying == true)
                        m_engineSound.Pause();

                    m_canStopTut = true;
                    m_canlaunch = true;
                }
            }
        }

        /// <summary>
        /// Acts only on the first call after a reset. It stores the current angle in the game so
        /// Reset can restore the aim.
        /// </summary>
        private void Launch()
        {
            if (m_launched == false)
            {
                // The charging sound stops once the ship leaves the planet.
                m_launchSound.Pause();

                m_launched = true;
                ((Game1)Game).oldRotation = m_rot.Z;
                // (0, Max, 0) times LaunchPower/Max is (0, LaunchPower, 0), then rotated to the
                // nose: a charge of 250 launches at speed 250.
                m_vel = new Vector3(0, m_MaxLaunchPower, 0) * (m_LaunchPower / m_MaxLaunchPower);
                Matrix transform = Matrix.CreateTranslation(m_vel) * Matrix.CreateRotationZ(m_rot.Z);

                m_vel = transform.Translation;

                // Places the ship at its rotated spot around the planet, the same point used for
                // the ignition effect, so flight starts where the ship was drawn.
                transform = Matrix.CreateTranslation(m_position - m_startingPlanet.GetPosition()) * Matrix.CreateRotationZ(m_rot.Z) * Matrix.CreateTranslation(m_startingPlanet.GetPosition() - m_position) * Matrix.CreateTranslation(m_position);

                m_position = transform.Translation;


                Vector3 direction = Vector3.Transform(new Vector3(0, 1.0f, 0), Matrix.CreateRotationZ(m_rot.Z));

                direction.Normalize();

                m_pe = ((Game1)Game).m_particleSystem.AddEmitter("BlastOff");

                ((Game1)Game).soundBank.PlayCue("Explosion");

                m_pe.SetPos(m_position + -direction * 45.0f);

            }
        }

        /// <summary>
        /// Drawing is skipped while the reset timer still holds its full value, before its first
        /// countdown tick.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

            //not 0 because  start of level we crash into the planet
            if (m_resetTimer == MAXRESETTIME)
                return;

            IGraphicsDeviceService service = (IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService));

            GraphicsDevice device = service.GraphicsDevice;
            RenderState rs = device.RenderState;

            // Snapshot of the device render state, restored after the meshes so model drawing does
            // not change state for later draws.
            DrawUtils.FuckingRenderState renderState = new DrawUtils.FuckingRenderState();
            DrawUtils.CopyRenderState(renderState, device.RenderState);


            // Bone transforms place each mesh within the model before the world transform applies.
            Matrix[] transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m_model.Meshes)
            {

                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();

                    // Before launch the ship's offset from the planet centre is scaled by 1 -
                    // timer/MAXRESETTIME, so it slides out during the reset countdown (halfway at
                    // 0.125 s left), and is then rotated about the planet.
                    if (m_launched == false)
                    {
                        effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(m_scale)
                            * Matrix.CreateTranslation((m_position - m_startingPlanet.GetPosition()) * (1.0f - (m_resetTimer / MAXRESETTIME)))
                            * Matrix.CreateRotationZ(m_rot.Z) * Matrix.CreateTranslation(m_startingPlanet.GetPosition() - m_position)
                            * Matrix.CreateTranslation(m_position);
                    }
                    else
                    {
                        // In flight the ship spins about Y, is aimed by Z and is placed at its
                        // position.
                        effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(m_scale)
                            * Matrix.CreateRotationY(m_rot.Y) * Matrix.CreateRotationZ(m_rot.Z)
                            * Matrix.CreateTranslation(m_position);
                    }

                    // The camera looks straight down its own XY line toward z = 0, so the view
                    // stays top-down wherever the camera moves.
                    effect.View = Matrix.CreateLookAt(((Game1)Game).cameraPosition, new Vector3(((Game1)Game).cameraPosition.X,
                        ((Game1)Game).cameraPosition.Y, 0), Vector3.Up);


                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f),
                        ((Game1)Game).aspectRatio,
                        1.0f, 10000.0f);

                    // Heat as a fraction of the maximum, clamped to 0..1, removes green and blue:
                    // heat 50 of 100 gives (1, 0.5, 0.5), a red tint.
                    effect.DiffuseColor = new Vector3(1.0f, 1.0f - MathHelper.Clamp(m_currentHeat/m_maxHeat, 0,1), 
                        1.0f - MathHelper.Clamp((m_currentHeat/m_maxHeat), 0,1));
                    effect.CommitChanges();
                }

                // This calls the above effect for 3D rendering.
                mesh.Draw();
            }

            DrawUtils.CopyRenderState(device.RenderState, renderState);


            base.Draw(gameTime);
        }

        /// <summary>
        /// Loads the model named by m_model_name under Models, so SetupData must have set the name
        /// before content loads, and fetches the two reused sound cues.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            //loads the model for the ship
            m_model = Game.Content.Load<Model>(@"Models\"+m_model_name);

            #region Loading effects and Sounds
            m_engineSound = ((Game1)Game).soundBank.GetCue("Boost");
            m_launchSound = ((Game1)Game).soundBank.GetCue("Launch");
            #endregion
        }

        /// <summary>
        /// Stops both cues at once and removes the planet and wormhole components the constructor
        /// added.
        /// </summary>
        public void  Unload()
        {
            if (m_engineSound != null)
                m_engineSound.Stop(AudioStopOptions.Immediate);
            if (m_launchSound != null)
                m_launchSound.Stop(AudioStopOptions.Immediate);

            Game.Components.Remove(m_startingPlanet);
            Game.Components.Remove(m_Wormhole);
        }

        /// <summary>
        /// Silences the ship and switches off the planet and wormhole without removing them from
        /// the game.
        /// </summary>
        public void Hide()
        {
            if (m_engineSound != null)
                m_engineSound.Stop(AudioStopOptions.Immediate);
            if (m_launchSound != null)
                m_launchSound.Stop(AudioStopOptions.Immediate);

            m_startingPlanet.Visible = false;
            m_startingPlanet.Enabled = false;
            m_Wormhole.Visible = false;
            m_Wormhole.Enabled = false;
        }

        /// <summary>
        /// Order matters: hard-coded values are set first and SetupData then overwrites most of
        /// them from the level data. The angle is restored after SetupData's SetRotation, so the
        /// last launch aim carries over into the retry.
        /// </summary>
        public override void Reset()
        {
            // Restarts the countdown that freezes input and hides the ship at first.
            m_resetTimer = MAXRESETTIME;
            //wormhole is reset with the level
            m_Wormhole.Reset();
            m_Wormhole.Enabled = false;

            m_launched = false;
            m_finished = false;
            m_dead = false;
            m_vel = new Vector3(0, 0, 0);
            //var uploads for this level come from here
            m_Fuel = 100;
            m_MaxFuel = 100;
            m_totalForces = 0;
            m_thrustingTime = 0;
            m_canlaunch = false;
            m_LaunchPower = 0;
            m_MaxLaunchPower = 100;
            m_perfect_launch = true;
            SetupData();
            m_rot.Z = ((Game1)Game).oldRotation;
            m_startingPlanet.SetRotation(m_rot.Z);

            // Pauses any running cue; the fresh GameTime only satisfies the signature.
            PauseUpdate(new GameTime());
            base.Reset();

        }

        /// <summary>
        /// Runs only while alive and unfinished. The wormhole counts only when enabled, astronauts
        /// only while visible, and both the ship and the astronaut respond to an astronaut hit.
        /// </summary>
        public override void UpdateCollision()
        {
            if (!m_dead && !m_finished)
            {
                if (m_Wormhole.Enabled == true && Collide(m_Wormhole))
                {
                    CollisionResponce(m_Wormhole);
                }

                List<Planet> planets = ((Game1)Game).GetPlanetList();

                for (int i = 0; i < planets.Count; i++)
                {
                    if (Collide(planets[i]))
                    {
                        CollisionResponce(planets[i]);
                    }
                }
                List<Astronaught> astronaughts = ((Game1)Game).GetAstronaughtList();

                for (int i = 0; i < astronaughts.Count; i++)
                {
                    if (astronaughts[i].Visible == true && Collide(astronaughts[i]))
                    {
                        CollisionResponce(astronaughts[i]);
                        astronaughts[i].CollisionResponce(this);
                    }

                }

                base.UpdateCollision();

            }
        }

        /// <summary>
        /// Chooses by the other object's ToString name: astronauts are collected, the wormhole
        /// finishes the level, and anything else, such as a planet, explodes the ship.
        /// </summary>
        public override void CollisionResponce(GameObject other)
        {
            if (other.ToString().Equals("Astronaught"))
            {
                ((Game1)Game).m_hud.CollectedAstronaught();
                ((Game1)Game).m_particleSystem.AddEmitter("Astro").SetPos(other.GetPosition());
                // Refreshes the wormhole after each collected astronaut.
                m_Wormhole.UpdateMesh();
                ((Game1)Game).soundBank.PlayCue("Astronaut");
            }
            else if (other.ToString().Equals("Wormhole"))
            {
                ((Game1)Game).m_particleSystem.AddEmitter("Warp").SetPos(m_position);


                // Finishing freezes input and physics in Update and starts the shrink timer.
                m_finished = true;
                // finishing tiime the ship lingers in the universe
                m_finnishTimer = FINNISHTIME;

                ((Game1)Game).soundBank.PlayCue("Warpgate");
                if (m_engineSound.IsPlaying == true)
                {
                    m_engineSound.Pause();
                }
            }
            else
            {
                Explode();
            }
        }

        /// <summary>
        /// Before launch and in flight this matches Draw's world transform, without the bone
        /// transforms, and returns its translation. A dead ship targets the starting planet and a
        /// finished one targets the wormhole.
        /// </summary>
        public Vector3 GetCameraTargetPosition()
        {

            Vector3 position = Vector3.Zero;
            if (!m_dead && !m_finished )
            {


                Matrix transform = Matrix.Identity;
                if ( m_launched == false )
                {
                    transform = Matrix.CreateScale( m_scale ) * Matrix.CreateTranslation( ( m_position - m_startingPlanet.GetPosition() ) * ( 1.0f - ( m_resetTimer / MAXRESETTIME ) ) ) *
                                Matrix.CreateRotationZ( m_rot.Z ) * Matrix.CreateTranslation( m_startingPlanet.GetPosition() - m_position ) *
                                Matrix.CreateTranslation( m_position );
                }
                else
                {
                    transform = Matrix.CreateScale( m_scale ) * Matrix.CreateRotationY( m_rot.Y ) * Matrix.CreateRotationZ( m_rot.Z ) *
                        Matrix.CreateTranslation( m_position );
                }

                position = transform.Translation;
            }
            else if ( m_dead )
            {
                position = m_startingPlanet.GetPosition();
            }
            else if ( m_finished )
            {
                position = m_Wormhole.GetPosition();
            }

            return position;
        }

        /// <summary>
        /// The Dead check means repeat calls from air, heat or collisions add only one explosion;
        /// the ship is hidden and its engine paused.
        /// </summary>
        public void Explode()
        {
            if (!Dead)
            {
                ((Game1)Game).m_particleSystem.AddEmitter("Explode").SetPos(m_position);

                ((Game1)Game).soundBank.PlayCue("Explosion");


                m_dead = true;
                Visible = false;
                if (m_engineSound.IsPlaying == true)
                {
                    m_engineSound.Pause();
                }


            }
        }
    }
}
