/*
 * Loads named particle effects from XML and runs emitters that spawn, move and age sprites,
 * drawing each sprite as a textured quad that faces the camera. LoadParticleEffects must run
 * before AddEmitter, Update or Draw, because it fills the effect table and creates the BasicEffect
 * that Draw uses. Each Update steps every emitter with the shared Random and drops those whose
 * Update returns false. Draw builds a fresh vertex array per emitter, blending size and colour by
 * age over life, and issues one draw per emitter with that effect's texture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Ixrero
{
    /// <summary>
    /// One effect of the particle XML: what an emitter of that name spawns.
    /// </summary>
    public class ParticleEffect
    {
        public Texture2D m_texture;
        public int m_count;
        /// <summary>
        /// Seconds over which m_count particles are spawned evenly; zero or less spawns them all on
        /// the first Update.
        /// </summary>
        public float m_duration;
        /// <summary>
        /// Seconds a particle lives; it is removed once its age reaches this.
        /// </summary>
        public float m_life;
        public float m_speed;
        /// <summary>
        /// Half-angle, in radians, of the random spread around EmitterRotation.Z.
        /// </summary>
        public float m_spread;
        public float m_size;
        public float m_endSize;
        public Color m_color;
        public Color m_endColor;
    }

    /// <summary>
    /// A live particle: where it is, where it goes and how old it is.
    /// </summary>
    public struct ParticleSprite
    {
        public Vector3 m_pos;
        public Vector3 m_vel;
        public float m_age;
    }

    /// <summary>
    /// Spawns one effect's particles at its position over the effect's duration, then ends
    /// once they have all expired.
    /// </summary>
    public class ParticleEmitter
    {
        public ParticleEffect m_effect;
        public List<ParticleSprite> m_particles = new List<ParticleSprite>();
        /// <summary>
        /// Multiplies only the spawn speed, not the emitter velocity added to it.
        /// </summary>
        public float VelocityScale = 1.0f;
        public Vector3 EmitterRotation = Vector3.Zero;
        protected Vector3 m_pos;
        /// <summary>
        /// Added to every new particle's velocity, so particles carry the emitter's motion.
        /// </summary>
        protected Vector3 m_vel;
        protected float m_time;
        /// <summary>
        /// Particles spawned so far, compared with the count due by m_time so that each particle is
        /// spawned exactly once.
        /// </summary>
        protected int m_spawned;

        public ParticleEmitter(ParticleEffect effect)
        {
            m_effect = effect;
        }

        public void SetPos(Vector3 pos)
        {
            m_pos = pos;
        }

        public void SetVelocity(Vector3 vel)
        {
            m_vel = vel;
        }

        /// <summary>
        /// Ages and moves the particles, spawns the ones due by now; false once the emitter has ended.
        /// </summary>
        public bool Update(float elapsed, Random random)
        {
            m_time += elapsed;
            // Iterating backwards lets RemoveAt drop a particle without skipping the next one.
            // ParticleSprite is a struct, so the changed copy has to be written back.
            for (int i = m_particles.Count - 1; i >= 0; i--)
            {
                ParticleSprite p = m_particles[i];
                p.m_age += elapsed;
                p.m_pos += p.m_vel * elapsed;
                if (p.m_age >= m_effect.m_life)
                    m_particles.RemoveAt(i);
                else
                    m_particles[i] = p;
            }
            // The due count grows linearly with time. For example, count 20 over duration 2 gives
            // 5 after 0.5 s, and stays at 20 from 2 s on.
            int due = m_effect.m_duration <= 0 ? m_effect.m_count : Math.Min(m_effect.m_count, (int)(m_effect.m_count * m_time / m_effect.m_duration));
            for (; m_spawned < due; m_spawned++)
            {
                // Angle 0 points along +Y, and the direction (-sin, cos) turns counterclockwise
                // from there, so angle π/2 gives (-1, 0).
                float angle = EmitterRotation.Z + random.NextFloat(-m_effect.m_spread, m_effect.m_spread);
                ParticleSprite p = new ParticleSprite();
                p.m_pos = m_pos;
                p.m_vel = m_vel + new Vector3(-(float)Math.Sin(angle), (float)Math.Cos(angle), 0) * m_effect.m_speed * VelocityScale;
                m_particles.Add(p);
            }
            // The emitter stays alive until every particle has been spawned and the last one has
            // expired.
            return m_spawned < m_effect.m_count || m_particles.Count > 0;
        }
    }

    /// <summary>
    /// The game's particle system: effects by name from an XML file, emitters, and their
    /// particles drawn as camera-facing textured quads in world space.
    /// </summary>
    public class Particle
    {
        public Dictionary<string, ParticleEffect> m_effects = new Dictionary<string, ParticleEffect>();
        public List<ParticleEmitter> m_emitters = new List<ParticleEmitter>();
        protected BasicEffect m_basicEffect;
        protected Random m_random = new Random();

        /// <summary>
        /// Reads &lt;particles&gt;&lt;effect name texture count duration life speed spread size endSize color endColor/&gt;
        /// (colours "R G B A", 0-255; textures loaded from textureFolder).
        /// </summary>
        public void LoadParticleEffects(string xmlPath, ContentManager content, GraphicsDevice device, string textureFolder)
        {
            XmlDocument doc = new XmlDocument();
            using (Stream stream = TitleContainer.OpenStream(xmlPath))
            {
                doc.Load(stream);
            }
            foreach (XmlElement node in doc.DocumentElement.SelectNodes("effect"))
            {
                ParticleEffect effect = new ParticleEffect();
                // A missing numeric attribute comes back as an empty string, which the parses
                // below reject with a FormatException.
                effect.m_texture = content.Load<Texture2D>(textureFolder + "/" + node.GetAttribute("texture"));
                effect.m_count = int.Parse(node.GetAttribute("count"), CultureInfo.InvariantCulture);
                effect.m_duration = ReadFloat(node, "duration");
                effect.m_life = ReadFloat(node, "life");
                effect.m_speed = ReadFloat(node, "speed");
                effect.m_spread = ReadFloat(node, "spread");
                effect.m_size = ReadFloat(node, "size");
                effect.m_endSize = ReadFloat(node, "endSize");
                effect.m_color = ReadColor(node, "color");
                effect.m_endColor = ReadColor(node, "endColor");
                // A repeated name replaces the earlier effect.
                m_effects[node.GetAttribute("name")] = effect;
            }
            m_basicEffect = new BasicEffect(device);
            m_basicEffect.TextureEnabled = true;
            m_basicEffect.VertexColorEnabled = true;
        }

        static float ReadFloat(XmlElement node, string name)
        {
            return float.Parse(node.GetAttribute(name), CultureInfo.InvariantCulture);
        }

        static Color ReadColor(XmlElement node, string name)
        {
            string[] c = node.GetAttribute(name).Split(' ');
            // A colour with fewer than four space-separated parts throws, and extra parts are
            // ignored.
            return new Color(int.Parse(c[0]), int.Parse(c[1]), int.Parse(c[2]), int.Parse(c[3]));
        }

        public ParticleEmitter AddEmitter(string name)
        {
            // An unknown name throws KeyNotFoundException. The emitter sits at the zero vector
            // until SetPos is called.
            ParticleEmitter emitter = new ParticleEmitter(m_effects[name]);
            m_emitters.Add(emitter);
            return emitter;
        }

        public void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // A single RemoveAll both steps each emitter and drops the ones that have ended.
            m_emitters.RemoveAll(e => !e.Update(elapsed, m_random));
        }

        public void Draw(GameTime gameTime, Matrix view, Matrix projection)
        {
            GraphicsDevice device = m_basicEffect.GraphicsDevice;
            // The inverted view is the camera's world matrix, and its Right and Up axes make each
            // quad face the camera.
            Matrix camera = Matrix.Invert(view);
            device.BlendState = BlendState.Additive;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;
            m_basicEffect.View = view;
            m_basicEffect.Projection = projection;
            foreach (ParticleEmitter emitter in m_emitters)
            {
                if (emitter.m_particles.Count == 0)
                    continue;
                ParticleEffect effect = emitter.m_effect;
                VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[emitter.m_particles.Count * 6];
                int v = 0;
                foreach (ParticleSprite p in emitter.m_particles)
                {
                    // t is age over life, so age 0.25 with life 1 gives t = 0.25. The size is
                    // halved because right and up each reach from the centre to an edge.
                    float t = p.m_age / effect.m_life;
                    float size = MathHelper.Lerp(effect.m_size, effect.m_endSize, t) / 2;
                    Color color = Color.Lerp(effect.m_color, effect.m_endColor, t);
                    Vector3 right = camera.Right * size, up = camera.Up * size;
                    VertexPositionColorTexture topLeft = new VertexPositionColorTexture(p.m_pos - right + up, color, new Vector2(0, 0));
                    VertexPositionColorTexture topRight = new VertexPositionColorTexture(p.m_pos + right + up, color, new Vector2(1, 0));
                    VertexPositionColorTexture bottomLeft = new VertexPositionColorTexture(p.m_pos - right - up, color, new Vector2(0, 1));
                    VertexPositionColorTexture bottomRight = new VertexPositionColorTexture(p.m_pos + right - up, color, new Vector2(1, 1));
                    // Two triangles per particle share the top-right and bottom-left corners;
                    // culling is off, so winding does not matter.
                    vertices[v++] = topLeft;
                    vertices[v++] = topRight;
                    vertices[v++] = bottomLeft;
                    vertices[v++] = bottomLeft;
                    vertices[v++] = topRight;
                    vertices[v++] = bottomRight;
                }
                m_basicEffect.Texture = effect.m_texture;
                m_basicEffect.CurrentTechnique.Passes[0].Apply();
                // Each particle's six vertices form two triangles.
                device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, emitter.m_particles.Count * 2);
            }
        }
    }
}
