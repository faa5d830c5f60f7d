/*
 * Moves a model around a circle of radius m_rotationRadius in the XY plane while it spins about
 * its Y and Z axes, and draws it with BasicEffect from a camera that looks straight down at the z
 * = 0 plane. Each Update advances a private clock, which runs four times as fast while the game's
 * speedUp flag is set. It derives the orbit offset from that clock and re-reads the center from
 * m_parent when one is attached. LoadContent must run before Draw, because Draw reads m_model. A
 * collision hides the object, and Reset shows and enables it again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;

namespace GardaRix
{
    public class Astronaught : GameObject
    {
        protected float m_rotationOffset;
        public float RotationRadius { get { return m_rotationRadius; } set { m_rotationRadius = value; } }
        public GameObject m_parent;

        /// <summary>
        /// Returned and replaced through GetValue and SetValue.
        /// </summary>
        protected float m_value = 500.0f;
        protected Vector3 m_center = Vector3.Zero;
        protected float m_time;
        protected float m_rotationRadius = 100.0f;
        protected float m_revolutionPerSecond = 0.5f;

        public Astronaught(Game game)
            : base(game)
        {
            m_model_name = "Astronaught";
        }

        /// <summary>
        /// The center starts at the spawn position, so without a parent the orbit circles the point
        /// given in data.position.
        /// </summary>
        public Astronaught(Game game, Game1.AstronaughtData data)
            : base(game)
        {
            SetScale(data.scale);
            // The radius grows with the model's scale, so a scale of 2 gives 100.
            m_radius = 50 * data.scale;
            m_value = data.value;

            m_position = data.position;
            m_center = m_position;
            // Y and Z start at random angles of NextDouble times 200π, so objects created together
            // do not spin in step.
            m_rot = new Vector3(0.0f, (float)(((Game1)Game).random.NextDouble() * Math.PI * 200.0), (float)(((Game1)Game).random.NextDouble() * Math.PI * 200.0));
            m_model_name = data.modelName;
            m_rotationOffset = data.rotationOffset;
            m_rotationRadius = data.rotationRadius;
            m_revolutionPerSecond = data.revolutionPerSec;
        }

        public override string ToString()
        {
            return "Astronaught";
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {


            // The orbit clock counts in seconds, and speedUp makes one real second count as four.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (((Game1)Game).speedUp)
                elapsed *= 4;
            m_time += elapsed;

            // The angle is m_time·π·m_revolutionPerSecond + offset, so a full circle takes 2 /
            // m_revolutionPerSecond seconds. At the default 0.5 that is 4 seconds. At m_time = 1
            // with an offset of 0, the angle is 0.5π and the point sits at (radius, 0) from the
            // center.
            Vector3 vec = new Vector3((float)Math.Sin(m_time * Math.PI * m_revolutionPerSecond + m_rotationOffset), (float)Math.Cos(m_time * Math.PI * m_revolutionPerSecond + m_rotationOffset), 0f) * m_rotationRadius;

            // Re-reading the parent's position every frame lets the orbit follow a moving object.
            // Without a parent, m_center stays fixed.
            if (m_parent != null)
                m_center = m_parent.GetPosition();
            m_position = m_center + vec;


            // The spin counts in milliseconds: 1000 ms × 0.01° gives 10° per second about Y and
            // 20° about Z.
            elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (((Game1)Game).speedUp)
                elapsed *= 4;
            m_rot.Y += elapsed*MathHelper.ToRadians(.01f);
            m_rot.Z += elapsed*MathHelper.ToRadians(.02f);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {

            // Copy any parent transforms.
            Matrix[] transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the model. A model can have multiple meshes, so loop.
            foreach (ModelMesh mesh in m_model.Meshes)
            {
                // This is where the mesh orientation is set, as well 
                // as our camera and projection.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    // Scale is applied first, then rotation about Z, then about Y, then
                    // translation to the orbit position. This order makes the model spin in place
                    // rather than swing around the origin.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(m_scale) *
                        Matrix.CreateRotationZ(m_rot.Z) * Matrix.CreateRotationY(m_rot.Y) * Matrix.CreateTranslation(m_position);
                    // The camera looks from cameraPosition straight at the point below it on z =
                    // 0.
                    effect.View = Matrix.CreateLookAt(((Game1)Game).cameraPosition,
                        new Vector3(((Game1)Game).cameraPosition.X, ((Game1)Game).cameraPosition.Y, 0),
                        Vector3.Up
                    ) ;
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                        MathHelper.ToRadians(45.0f), ((Game1)Game).aspectRatio,
                        1.0f, 10000.0f);
                }
                // Draw the mesh, using the effects set above.
                mesh.Draw();
            }

            base.Draw(gameTime);

        }

        protected override void LoadContent()
        {
            base.LoadContent();
            m_model = Game.Content.Load<Model>(@"Models\" + m_model_name);
        }

        public override void Reset()
        {
            Visible = true;
            Enabled = true;
            base.Reset();
        }

        public float GetValue()
        {
            return m_value;
        }

        public void SetValue(float val)
        {
            m_value = val;
        }

        /// <summary>
        /// The model is hidden on contact, and Reset is what makes it visible again.
        /// </summary>
        public override void CollisionResponce(GameObject other)
        {
            Visible = false;
            base.CollisionResponce(other);
        }


    }
}
