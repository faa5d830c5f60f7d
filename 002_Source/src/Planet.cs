/*
 * Models an orbiting body that circles a centre, spins, and pulls on other objects. GetForce gives
 * an inverse-square pull, and GetForceGrid gives a force that falls off more slowly; stars also
 * give off heat. The data constructor copies a Game1.PlanetData record, then recursively builds
 * child astronauts and planets. It registers them in the game's lists and components and points
 * their m_parent at this planet, so each child orbits wherever its parent is. Update advances the
 * orbit and, for the starting planet, animates its scale, and Draw renders the loaded model
 * through a top-down camera.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GardaRix
{
    public class Planet : GameObject
    {
        /// <summary>
        /// Numerator of both force formulas; a negative value turns the pull into a push.
        /// </summary>
        protected float m_gravityConstant = 80000;

        /// <summary>
        /// Full-size scale that the starting-planet animation shrinks from and grows back to.
        /// </summary>
        public Vector3 m_startingScale = Vector3.One;

        public float RotationRadius
        {
            get { return m_rotationRadius; }
            set { m_rotationRadius = value; }
        }

        protected Vector3 m_center = Vector3.Zero;
        protected float m_rotationRadius = 100.0f;
        protected float m_revolutionPerSecond = 0.5f;
        /// <summary>
        /// Phase in radians added to the orbit angle, spreading planets around the same centre.
        /// </summary>
        protected float m_rotationOffset;
        protected float m_pulseOffset;
        protected float m_pulseWaveOffset;
        protected float m_coneCosine = 0.9f;

        protected enum PulseType
        {
            Sin,
            Square,
            Linear
        }

        protected PulseType m_pulseType;
        protected float m_pulsePerSecond;
        protected float m_heatConstant = 1;
        protected float m_pushForce;
        protected float m_turnPerSecond;
        protected float m_turnOffset;
        protected bool m_isStar;
        protected bool m_isBlackholeDraw = false;

        /// <summary>
        /// Object whose position becomes this planet's orbit centre on each Update; while it is
        /// null the centre stays at the starting position.
        /// </summary>
        public GameObject m_parent;

        /// <summary>
        /// Marks the planet whose scale animates with the player's launch in Update.
        /// </summary>
        public bool m_startingPlanet;

        /// <summary>
        /// Seconds of accumulated game time, running four times faster while speedUp is on; it
        /// drives the orbit angle.
        /// </summary>
        protected float m_time;

        public Planet(Game game)
            : base(game)
        {
            m_startingScale = m_scale;
        }

        public Planet(Game game, Game1.PlanetData data)
            : base(game)
        {
            SetScale(data.scale);
            // Collision radius follows scale at 100 units per scale unit, so scale 1.5 gives
            // radius 150.
            m_radius = 100 * data.scale;
            // A force of zero selects a default that grows with the square of scale: scale 2 gives
            // 2*2*24000+40000 = 136000.
            if (data.force == 0)
            {
                m_gravityConstant = data.scale * data.scale * 24000 + 40000;
            }
            else
            {
                m_gravityConstant = data.force;
            }
            m_position = data.position;

            // The orbit centre starts at the given position; Update replaces it with the parent's
            // position when there is a parent.
            m_center = m_position;

            // Ordinary planets get a random tilt on each axis. Bodies whose model name contains
            // "hole", and stars, are drawn unlit instead. Stars face straight on, and the "hole"
            // models are turned a quarter turn about X.
            if (!data.modelName.Contains("hole") && !data.isStar)
            {
                m_rot = new Vector3((float)(((Game1)Game).random.NextDouble() * Math.PI * 200),
                                    (float)(((Game1)Game).random.NextDouble() * Math.PI * 200),
                                    (float)(((Game1)Game).random.NextDouble() * Math.PI * 200));
            }
            else
            {
                m_isBlackholeDraw = true;
                if (data.isStar)
                {
                    m_rot = new Vector3(0, 0, 0);
                }
                else
                {
                    m_rot = new Vector3((float)Math.PI / 2, 0, 0);
                }
            }

            m_model_name = data.modelName;
            
            m_rotationOffset = data.rotationOffset;
            m_rotationRadius = data.rotationRadius;
            m_revolutionPerSecond = data.revolutionPerSec;

            m_pulseOffset = data.pulseOffset;
            m_pulseWaveOffset = data.pulseWaveOffset;

            // A null pulse type leaves the enum at its default, Sin, and unrecognised strings also
            // map to Sin.
            if (data.pulseType != null)
            {
                if (data.pulseType.Equals("Square"))
                {
                    m_pulseType = PulseType.Square;
                }
                else if (data.pulseType.Equals("Linear"))
                {
                    m_pulseType = PulseType.Linear;
                }
                else
                {
                    m_pulseType = PulseType.Sin;
                }
            }
            m_pulsePerSecond = data.pulsePerSec;
            m_pushForce = data.pushForce;
            // Takes the cosine of half the cone angle given in degrees; a 90 degree cone gives cos
            // 45 degrees, about 0.707.
            m_coneCosine = (float)Math.Cos(data.coneAngle / 2 * Math.PI / 180);

            // The spin rate varies at random per planet between 0.5 and 1.5 times the configured
            // rate, since NextDouble minus 0.5 lies in [-0.5, 0.5).
            m_turnPerSecond = data.turnPerSec + (float)(((Game1)Game).random.NextDouble() - .5) * data.turnPerSec;
            m_turnOffset = data.turnOffset;
            // The turn offset is added to Z after the initial rotation has been chosen, so it
            // applies to both random and fixed orientations.
            m_rot.Z += m_turnOffset;

            m_isStar = data.isStar;
            m_heatConstant = data.heatConstant;

            //get all the astronaughts and load them as components
            if (data.astronaughtData != null)
            {
                for (int i = 0; i < data.astronaughtData.Length; ++i)
                {
                    // Each astronaut is stored in the game's list, attached to this planet as its
                    // parent and added as a component so the game updates and draws it.
                    Astronaught astro = new Astronaught(Game, data.astronaughtData[i]);
                    ((Game1)Game).m_AstronaughtList.Add(astro);
                    astro.m_parent = this;
                    Game.Components.Add(astro);
                }
            }

            //get all the planets children
            if (data.planetData != null)
            {
                for (int i = 0; i < data.planetData.Length; ++i)
                {
                    // The type string picks the subclass, and unknown types become a plain Planet.
                    // Each child runs this same constructor, so nested systems are built
                    // recursively to any depth.
                    Planet planet = null;
                    if (data.planetData[i].type.Equals("planet"))
                    {
                        planet = new Planet(Game, data.planetData[i]);
                    }
                    else if (data.planetData[i].type.Equals("blackhole"))
                    {
                        planet = new BlackHole(Game, data.planetData[i]);
                    }
                    else if (data.planetData[i].type.Equals("pulsar"))
                    {
                        planet = new Pulsar(Game, data.planetData[i]);
                    }
                    else if (data.planetData[i].type.Equals("quasar"))
                    {
                        planet = new Quasar(Game, data.planetData[i]);
                    }
                    else
                    {
                        planet = new Planet(Game, data.planetData[i]);
                    }
                    
                    ((Game1)Game).m_PlanetList.Add(planet);
                    planet.m_parent = this;
                    Game.Components.Add(planet);
                }
            }

            // Captured last, after SetScale, so the starting scale equals the configured scale.
            m_startingScale = m_scale;
        }

        public override string ToString()
        {
            return "Planet";
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Speed-up mode scales the elapsed time, making spin and orbit run four times faster.
            if (((Game1)Game).speedUp)
                elapsed *= 4;
            m_time += elapsed;
            // Stars spin about Z, the viewing axis, while other bodies spin about Y.
            if (!m_isStar)
            {
                m_rot.Y += (float)(elapsed * Math.PI * m_turnPerSecond);
            }
            else
            {
                m_rot.Z += (float)(elapsed * Math.PI * m_turnPerSecond);
            }

            //function that moves the position from the center, the center can MOVE
            Vector3 offset = new Vector3((float)Math.Sin(m_time * Math.PI * m_revolutionPerSecond + m_rotationOffset),
                                        (float)Math.Cos(m_time * Math.PI * m_revolutionPerSecond + m_rotationOffset), 0) * m_rotationRadius;
            // The offset traces a circle in the XY plane at angle m_time * pi *
            // m_revolutionPerSecond + m_rotationOffset. One full circle therefore takes 2 /
            // m_revolutionPerSecond seconds, which is 4 seconds at 0.5. With zero phase at time 0,
            // the planet sits at the centre plus (0, radius).
            if (m_parent != null)
                m_center = m_parent.GetPosition();

            m_position = m_center + offset;

            if (m_startingPlanet)
            {
                // Once the ship has launched and is alive, the starting planet shrinks to nothing
                // over half a second; otherwise it grows back over the same time. Each frame adds
                // or removes m_startingScale * elapsed / 0.5 on every axis.
                float animateTime = .5f;
                if (((Game1)Game).m_playerShip.m_launched && !((Game1)Game).m_playerShip.Dead)
                {
                    if (m_scale != Vector3.Zero)
                    {
                        m_scale -= m_startingScale * elapsed / animateTime;
                        // Clamps at zero and spawns the "Astro" emitter; from then on the !=
                        // Vector3.Zero check skips shrinking, so the emitter is added only once
                        // per disappearance.
                        if (m_scale.X <= 0)
                        {
                            m_scale = Vector3.Zero;
                            ((Game1)Game).m_particleSystem.AddEmitter("Astro").SetPos(GetPosition());
                        }
                    }
                }
                else
                {
                    if (m_scale != m_startingScale)
                    {
                        m_scale += m_startingScale * elapsed / animateTime;
                        // Growth that overshoots is clamped to the starting scale, after which the
                        // != check stops further growth.
                        if (m_scale.X > m_startingScale.X)
                        {
                            m_scale = m_startingScale;
                        }
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Snapshots the current render state so it can be restored at the end. It then
            // switches on alpha blending plus depth testing and writing for the model.
            IGraphicsDeviceService igds = (IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice dev = igds.GraphicsDevice;
            DrawUtils.FuckingRenderState oldState = new DrawUtils.FuckingRenderState();
            DrawUtils.CopyRenderState(oldState, dev.RenderState);

            dev.RenderState.AlphaBlendEnable = true;
            dev.RenderState.DepthBufferEnable = true;
            dev.RenderState.DepthBufferWriteEnable = true;

            dev.RenderState.BlendFunction = BlendFunction.Add;
            dev.RenderState.SourceBlend = Blend.SourceAlpha;
            dev.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            dev.SamplerStates[0] = SamplerState.LinearWrap;

            // Absolute bone transforms place each mesh within the model before the planet's own
            // transform is applied.
            Matrix[] transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (BasicEffect be in mesh.Effects)
                {
                    if (!m_isBlackholeDraw)
                    {
                        be.EnableDefaultLighting();
                    }
                    else
                    {
                        be.LightingEnabled = false;
                    }

                    // World transform order: bone, then scale, then rotation about Y, X and Z in
                    // turn, then translation to the planet's position.
                    be.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(m_scale) *
                        Matrix.CreateRotationY(m_rot.Y)
                        * Matrix.CreateRotationX(m_rot.X)
                        * Matrix.CreateRotationZ(m_rot.Z)
                        * Matrix.CreateTranslation(m_position);

                    // The view sits at the camera and looks at the point on the Z=0 plane directly
                    // beneath it, with Y as up. The projection uses a 45 degree field of view, the
                    // game's aspect ratio, a near plane of 1 and a far plane of 10000.
                    be.View = Matrix.CreateLookAt(((Game1)Game).cameraPosition,
                        new Vector3(((Game1)Game).cameraPosition.X,
                                    ((Game1)Game).cameraPosition.Y,
                                    0), Vector3.Up);
                    be.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), ((Game1)Game).aspectRatio, 1.0f, 10000.0f);
                    be.CommitChanges();
                }

                mesh.Draw();
            }

            dev.RenderState.AlphaBlendEnable = false;
            dev.RenderState.DepthBufferEnable = false;
            dev.RenderState.DepthBufferWriteEnable = false;
            base.Draw(gameTime);

            // Restores the render state saved at the start, so later drawing sees the settings
            // that were in force before this planet.
            DrawUtils.CopyRenderState(dev.RenderState, oldState);
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // Loads the model from the Models folder; Draw reads m_model, so this must have run
            // first.
            m_model = Game.Content.Load<Model>("Models\\" + m_model_name);
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Reset()
        {
            base.Reset();
        }

        public void SetGravity(float grav)
        {
            m_gravityConstant = grav;
        }
        public float GetGravity()
        {
            return m_gravityConstant;
        }

        /// <summary>
        /// Attraction toward this planet's centre, since the direction points from otherpos to the
        /// planet. The direction is scaled by gravity over distance squared, so gravity 80000 at
        /// distance 200 gives a magnitude of 80000 / 40000 = 2.
        /// </summary>
        public virtual Vector3 GetForce(Vector3 otherpos)
        {
            Vector3 force = Vector3.Zero;
            Vector3 direction = m_position - otherpos;

            // Inside three quarters of the collision radius no force is applied; for radius 100
            // that means closer than 75.
            if (direction.Length() < m_radius * 3/4) //simulating mass based on radius
            {
                direction.Normalize();
                direction *= m_radius;
                return Vector3.Zero;
            }

            float dist_squared = direction.LengthSquared();
            direction.Normalize();
            force = direction * (1/dist_squared) * m_gravityConstant;

            return force;
        }

        /// <summary>
        /// Only stars give heat, using inverse square times m_heatConstant; every other body
        /// returns 0. A heat constant of 1 at distance 10 gives 0.01.
        /// </summary>
        public virtual float GetHeat(Vector3 otherpos)
        {
            if (m_isStar)
            {
                Vector3 direction = m_position - otherpos;
                float dist_squared = direction.LengthSquared();
                return (1 / dist_squared) * m_heatConstant;
            }

            return 0;
        }

        /// <summary>
        /// This variant falls off as 1/distance and squares gravity's magnitude while keeping its
        /// sign. Gravity 80000 at distance 400 gives 80000 * 80000 / 100000 / 400 = 160. It has the
        /// same zero-force zone inside three quarters of the radius.
        /// </summary>
        public virtual Vector3 GetForceGrid(Vector3 otherpos)
        {
            Vector3 force = Vector3.Zero;
            Vector3 direction = m_position - otherpos;

            if (direction.Length() < m_radius * 3 / 4) //simulating mass based on radius
            {
                direction.Normalize();
                direction *= m_radius;
                return Vector3.Zero;
            }
            
            float dist = direction.Length();
            direction.Normalize();
            force = direction * (1 / dist) * m_gravityConstant * Math.Abs(m_gravityConstant) / 100000;

            return force;
        }
    }
}
