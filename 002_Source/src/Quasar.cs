/*
 * Defines a planet variant whose force depends on direction. Inside a double cone around its
 * rotated facing axis it pushes objects away, and elsewhere it pulls them in once they are beyond
 * three quarters of its radius. GetForce uses an inverse-square falloff, while GetForceGrid uses a
 * 1/d falloff with the strengths squared and their sign kept. Draw renders the model rotated about
 * Z by m_rot.Y, viewed from the game camera looking straight down at the z = 0 plane.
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
    class Quasar : Planet
    {
        public Quasar(Game game)
            : base(game)
        { }

        public Quasar(Game game, Game1.PlanetData data)
            : base(game, data)
        {
            // Starts with zero rotation, so the facing axis begins as world +Y.
            SetRotation(new Vector3(0, 0, 0));
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override string ToString()
        {
            return "Quasar";
        }

        public override void Draw(GameTime gameTime)
        {
            Matrix[] transforms = new Matrix[m_model.Bones.Count];

            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (BasicEffect currenteffect in mesh.Effects)
                {
                    currenteffect.EnableDefaultLighting();

                    // The model is scaled, turned about Z by m_rot.Y and then moved to m_position,
                    // on top of each mesh's bone transform.
                    currenteffect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(m_scale) * Matrix.CreateRotationZ(m_rot.Y) * Matrix.CreateTranslation(m_position);
                    // The camera looks along −Z at its own X/Y on the z = 0 plane, so the view is
                    // always top-down.
                    currenteffect.View = Matrix.CreateLookAt(((Game1)Game).cameraPosition, new Vector3(((Game1)Game).cameraPosition.X, ((Game1)Game).cameraPosition.Y, 0f), Vector3.Up);
                    currenteffect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), ((Game1)Game).aspectRatio, 1.0f, 10000.0f);
                }
                mesh.Draw();
            }
        }

        public override Vector3 GetForce(Vector3 otherpos)
        {
            Vector3 Force = Vector3.Zero;

            Vector3 facing = new Vector3(0f, 1f, 0f);

            // Rotating the translation (0, 1, 0) about Z and reading back Translation gives the
            // facing direction turned by m_rot.Y.
            Matrix RotMat = Matrix.CreateTranslation(facing) * Matrix.CreateRotationZ(m_rot.Y);
            facing = RotMat.Translation;
            facing.Normalize();

            // diff points from the other object toward the quasar, so a positive multiple of it
            // pulls inward.
            Vector3 diff = m_position - otherpos;
            float diffSquared = diff.LengthSquared();
            diff.Normalize();

            // The absolute value makes the cone extend both in front of and behind the facing
            // axis.
            if (Math.Abs(Vector3.Dot(facing, diff)) > m_coneCosine)
            {
                // Negating gives an outward push of magnitude m_pushForce/d². For example, at d =
                // 10 the push is m_pushForce/100.
                Force = (diff * 1 / (diffSquared)) * m_pushForce;
                Force *= -1;
            }
            else if (diffSquared > (m_radius * 3f / 4f) * (m_radius * 3f / 4f))
            {
                // Outside the cone the pull is m_gravityConstant/d², and inside 3/4 of the radius
                // the force stays zero.
                Force = (diff * 1 / (diffSquared)) * m_gravityConstant;
            }
            return Force;
        }

        public override Vector3 GetForceGrid(Vector3 otherpos)
        {
            Vector3 Force = Vector3.Zero;

            Vector3 facing = new Vector3(0f, 1f, 0f);

            Matrix RotMat = Matrix.CreateTranslation(facing) * Matrix.CreateRotationZ(m_rot.Y);
            facing = RotMat.Translation;
            facing.Normalize();

            Vector3 diff = m_position - otherpos;
            float diffLength = diff.Length();
            diff.Normalize();

            if (Math.Abs(Vector3.Dot(facing, diff)) > m_coneCosine)
            {
                // k·|k|/100000 keeps k's sign while squaring its size. For example, k = 1000 gives
                // 10, which is then divided by the distance.
                Force = (diff * 1/(diffLength)) * m_pushForce * Math.Abs(m_pushForce) / 100000f;
                Force *= -1;
            }
            else if (diffLength > m_radius * 3f / 4f)
            {
                // The squared comparison in GetForce is written here on the plain distance, so
                // both methods share the same 3/4 radius cut-off.
                Force = (diff * 1 / (diffLength)) * m_gravityConstant * Math.Abs(m_gravityConstant) / 100000f;
            }
            return Force;
        }
    }
}
