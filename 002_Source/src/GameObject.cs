/*
 * Base type for drawable game entities: it stores position, velocity, Euler rotation, scale, a
 * model and a collision radius, and treats collision as two overlapping spheres. Subclasses such
 * as Planet load the model and draw it, while Reset, UpdateCollision and CollisionResponce are
 * empty hooks here for subclasses to override.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GardaRix
{
    public class GameObject : DrawableGameComponent
    {
        protected Vector3 m_position = Vector3.Zero;
        protected Vector3 m_vel = Vector3.Zero;
        /// <summary>
        /// Euler angles in radians; Planet applies them as rotations about Y, then X, then Z when
        /// it builds its world matrix.
        /// </summary>
        protected Vector3 m_rot = Vector3.Zero;
        protected Vector3 m_scale = Vector3.One;
        protected Model m_model;
        /// <summary>
        /// Collision sphere radius in world units; Planet sets it to 100 times its scale.
        /// </summary>
        protected float m_radius;
        protected string m_model_name = "Models\\earth";

        public GameObject(Game game)
            : base(game)
        { }

        public override string ToString()
        {
            return "Game Object";
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public void SetPosition(Vector3 pos)
        {
            m_position = pos;
        }
        public Vector3 GetPosition()
        {
            return m_position;
        }

        /// <summary>
        /// Changes only the Z angle and leaves the X and Y angles as they were.
        /// </summary>
        public void SetRotation(float amount)
        {
            m_rot.Z = amount;
        }
        public void SetRotation(Vector3 amount)
        {
            m_rot = amount;
        }
        public Vector3 GetRotation()
        {
            return m_rot;
        }

        public virtual void Reset()
        { }

        public virtual void UpdateCollision()
        { }

        /// <summary>
        /// Sphere test that is true when the centres are strictly closer than the two radii added
        /// together. With radii 50 and 30, a distance of 70 collides, but a distance of exactly 80
        /// does not.
        /// </summary>
        public virtual bool Collide(GameObject other)
        {
            float distance = Vector3.Distance(m_position, other.GetPosition());

            if (distance < m_radius + other.GetCollisionRadius())
                return true;
            return false;
        }

        public virtual void CollisionResponce(GameObject other)
        {

        }

        public void SetCollisionRadius(float rad)
        {
            m_radius = rad;
        }
        public float GetCollisionRadius()
        {
            return m_radius;
        }

        public void SetModelName(string name)
        {
            m_model_name = name;
        }

        /// <summary>
        /// Applies the same factor on all three axes.
        /// </summary>
        public void SetScale(float scale)
        {
            m_scale = new Vector3(scale, scale, scale);
        }
        public void SetScale(Vector3 scale)
        {
            m_scale = scale;
        }
        public Vector3 GetScale()
        {
            return m_scale;
        }

        public Vector3 GetVelocity()
        {
            return m_vel;
        }
    }
}
