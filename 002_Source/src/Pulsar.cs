/*
 * A Planet whose gravity oscillates over time and whose size pulses with it. Update records the
 * current GameTime and advances a triangle wave. It then resizes the body from a sine of total
 * game time and lets Planet move it along its orbit. GetForce and GetForceGrid multiply the usual
 * Planet forces by a wave value chosen by the pulse type, so the pull can weaken, vanish or turn
 * into a push.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GardaRix
{
    public class Pulsar : Planet
    {
        //position gets updated in planet
        private GameTime currentTime;
        /// <summary>
        /// Triangle wave between -1 and 1 used by the Linear pulse type.
        /// </summary>
        private float m_pulseAmount;
        private float m_original_Radius;
        /// <summary>
        /// Direction in which the triangle wave is currently moving.
        /// </summary>
        private bool m_going_up = true;

        public Pulsar(Game game)
            : base(game)
        {
             m_original_Radius = m_radius;
        }

        public Pulsar(Game game, Game1.PlanetData data)
            : base(game, data)
        {
            // m_pulseAmount starts at 0, so the triangle wave begins at the wave offset. The
            // rotation is cleared here, replacing the orientation the base constructor chose.
            m_pulseAmount += m_pulseWaveOffset;
            m_original_Radius = m_radius;
            SetRotation(new Vector3(0, 0, 0));
        }

        public override void Update(GameTime gameTime)
        {
            currentTime = gameTime;

            if (m_going_up)
            {
                // The wave moves 2 * m_pulsePerSecond per second, so a full cycle from -1 to 1 and
                // back takes 2 / m_pulsePerSecond seconds.
                m_pulseAmount += (float)currentTime.ElapsedGameTime.TotalSeconds * 2 * m_pulsePerSecond;
            }
            else
            {
                m_pulseAmount -= (float)currentTime.ElapsedGameTime.TotalSeconds * 2 * m_pulsePerSecond;
            }

            //make it bounce off bounds
            if (m_pulseAmount < -1)
            {
                // Overshoot is reflected back inside the range and the direction flips: -1.2
                // becomes -0.8 heading up, and 1.1 becomes 0.9 heading down.
                m_going_up = true;
                m_pulseAmount = -1 - (m_pulseAmount + 1);
            }
            else if (m_pulseAmount > 1)
            {
                m_going_up = false;
                m_pulseAmount = 1 - (m_pulseAmount - 1);
            }

            // Radius is the original radius times (1 - (sin + pulseOffset) / 2). With zero offset
            // it swings from half the original radius when sin is 1 to 1.5 times it when sin is
            // -1. The body is therefore smallest when the Sin multiplier is largest. Scale stays
            // at radius / 100, matching Planet's 100 units of radius per scale unit.
            m_radius = m_original_Radius * (-(((float)Math.Sin(currentTime.TotalGameTime.TotalSeconds * Math.PI * m_pulsePerSecond + m_pulseWaveOffset) + m_pulseOffset) / 2 - 1));
            SetScale(m_radius / 100);

            base.Update(gameTime);
        }

        public override string ToString()
        {
            return "Pulsar";
        }

        public override Vector3 GetForce(Vector3 otherpos)
        {
            Vector3 direction = m_position - otherpos;

            if (direction.Length() < m_radius * 3 / 4) //simulating mass based on radius
            {
                direction.Normalize();
                direction *= m_radius;
                return Vector3.Zero;
            }

            float dist_squared = direction.LengthSquared();
            direction.Normalize();

            // Until the first Update stores a GameTime, the multiplier stays 1, which gives plain
            // Planet gravity.
            float multiplier = 1;
            if (currentTime != null)
            {
                switch (m_pulseType)
                {
                    case PulseType.Sin:
                        multiplier = (float)Math.Sin(currentTime.TotalGameTime.TotalSeconds * Math.PI * m_pulsePerSecond + m_pulseWaveOffset) + m_pulseOffset;
                        break;
                    // Square wave: +1 while the sine is positive and -1 otherwise, then shifted by
                    // the offset. With offset 0.5 it alternates between 1.5 and -0.5, so the
                    // pulsar alternates between pulling and pushing.
                    case PulseType.Square:
                        if (Math.Sin(currentTime.TotalGameTime.TotalSeconds * Math.PI * m_pulsePerSecond + m_pulseWaveOffset) > 0)
                            multiplier = 1;
                        else
                            multiplier = -1;
                        multiplier += m_pulseOffset;
                        break;
                    case PulseType.Linear:
                        multiplier = m_pulseAmount + m_pulseOffset;
                        break;
                    default:
                        break;
                }
            }
            // A negative multiplier reverses the force, so the pulsar repels.
            return direction * (1 / dist_squared) * m_gravityConstant * multiplier;
        }

        public override Vector3 GetForceGrid(Vector3 otherpos)
        {
            
            Vector3 direction = m_position - otherpos;
            float dist = direction.Length();
            direction.Normalize();

            float multiplier = 1;
            if (currentTime != null)
            {
                switch (m_pulseType)
                {
                    case PulseType.Sin:
                        multiplier = (float)Math.Sin(currentTime.TotalGameTime.TotalSeconds * Math.PI * m_pulsePerSecond + m_pulseWaveOffset) + m_pulseOffset;
                        break;
                    case PulseType.Square:
                        if (Math.Sin(currentTime.TotalGameTime.TotalSeconds * Math.PI * m_pulsePerSecond + m_pulseWaveOffset) > 0)
                            multiplier = 1;
                        else
                            multiplier = -1;
                        multiplier += m_pulseOffset;
                        break;
                    case PulseType.Linear:
                        multiplier = m_pulseAmount + m_pulseOffset;
                        break;
                    default:
                        break;
                }
            }
            
            // The zero-force zone depends on the phase. While pulling, nothing acts inside three
            // quarters of the radius; while pushing or at zero, nothing acts only inside one
            // quarter. For radius 100 that is 75 versus 25, so a push reaches nearer the centre.
            if ((dist < m_radius * 3 / 4 && multiplier > 0) || dist < m_radius * 1 / 4) //simulating mass based on radius
            {
                direction.Normalize();
                direction *= m_radius;
                return Vector3.Zero;
            }

            // As in Planet's grid force, this falls off as 1/distance, uses gravity times its own
            // magnitude over 100000, and is then scaled by the multiplier.
            return direction * (1 / dist) * m_gravityConstant * Math.Abs(m_gravityConstant) / 100000 * multiplier;
        }
    }
}
