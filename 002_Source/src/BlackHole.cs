/*
 * Gives a planet type whose pull on another position weakens with distance and drops to zero
 * inside three quarters of its radius. It provides one force and a separate grid force that scales
 * the gravity constant by its own size.
 */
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
            // Sets the rotation to the unit Z vector, only when built from planet data; the plain
            // constructor leaves the base default.
            SetRotation(new Vector3(0, 0, 1));
        }

        public override String ToString()
        {
            return "BlackHole";
        }

        /// <summary>
        /// Points from otherpos toward the hole; outside the cutoff the magnitude is
        /// m_gravityConstant divided by the distance cubed, e.g. constant 1000 at distance 10 gives
        /// 1000 / 1000 = 1.
        /// </summary>
        public override Vector3 GetForce(Vector3 otherpos)
        {
            Vector3 direction = m_position - otherpos;
            // Positions closer than 0.75 of m_radius get no force, so a radius of 40 cuts off
            // below 30.
            if (direction.Length() < m_radius * (3.0 / 4.0))
            {
                direction.Normalize();
                direction *= m_radius;
                return Vector3.Zero;
            }
            float distCubed = direction.LengthSquared() * direction.Length();
            direction.Normalize();
            return direction * (1.0f / distCubed) * m_gravityConstant;
        }

        public override Vector3 GetForceGrid(Vector3 otherpos)
        {
            Vector3 force = Vector3.Zero;
            Vector3 direction = m_position - otherpos;
            if (direction.Length() < m_radius * (3.0 / 4.0))
            {
                direction.Normalize();
                direction *= m_radius;
                return Vector3.Zero;
            }
            float distSquared = direction.LengthSquared();
            direction.Normalize();
            // Magnitude is G·|G| / 100000 / d², so the sign of G is kept: G = 1000 at d = 10 gives
            // 1000·1000 / 100000 / 100 = 0.1.
            force = direction * (1.0f / distSquared) * m_gravityConstant * Math.Abs(m_gravityConstant) / 100000.0f;
            return force;
        }
    }
}
