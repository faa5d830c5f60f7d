using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace GardaRix
{
    public class BlackHole : Planet
    {
        public BlackHole(Game game)
            : base(game)
        {
        }

        public BlackHole(Game game, Game1.PlanetData data)
            : base(game, data)
        {
            SetRotation(new Vector3(0, 0, 1));
        }

        public override String ToString()
        {
            return "BlackHole";
        }

        public override Vector3 GetForce(Vector3 otherpos)
        {
            Vector3 tvector = m_position - otherpos;
            if (tvector.Length() < m_radius * (3.0 / 4.0))
            {
                tvector.Normalize();
                tvector *= m_radius;
                return Vector3.Zero;
            }
            float dslengthsq = tvector.LengthSquared() * tvector.Length();
            tvector.Normalize();
            return tvector * (1.0f / dslengthsq) * m_gravityConstant;
        }

        public override Vector3 GetForceGrid(Vector3 otherpos)
        {
            Vector3 tvector = Vector3.Zero;
            Vector3 dist = m_position - otherpos;
            if (dist.Length() < m_radius * (3.0 / 4.0))
            {
                dist.Normalize();
                dist *= m_radius;
                return Vector3.Zero;
            }
            float dslengthsq = dist.LengthSquared();
            dist.Normalize();
            tvector = dist * (1.0f / dslengthsq) * m_gravityConstant * Math.Abs(m_gravityConstant) / 100000.0f;
            return tvector;
        }
    }
}
