namespace SwfSharp.XNA
{
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The base of the renderer's meshes: a triangle list in a vertex buffer.
    /// </summary>
    internal abstract class Renderable : IRenderable
    {
        /// <summary>
        /// The number of triangles.
        /// </summary>
        protected int m_nPrimitives;

        /// <summary>
        /// The renderer.
        /// </summary>
        protected Renderer m_renderer;

        /// <summary>
        /// The vertex declaration.
        /// </summary>
        protected VertexDeclaration m_vdecl;

        /// <summary>
        /// The vertex buffer.
        /// </summary>
        protected VertexBuffer m_vbuff;

        /// <summary>
        /// The vertices, kept for texture fills (their texture coordinates are made from the positions).
        /// </summary>
        protected DefaultVertex[] m_verts;

        /// <summary>
        /// Gets the device.
        /// </summary>
        protected GraphicsDevice Device
        {
            get
            {
                return this.m_renderer.Device;
            }
        }

        /// <summary>
        /// Draws the triangles with the renderer's effect, as it stands; a texture fill gets texture coordinates
        /// from the effect's TextureTransform applied to each position.
        /// </summary>
        public void Draw()
        {
            // An empty ShapeRenderable never sets m_renderer or its buffers, so this return must
            // come before any use of them.
            if (this.m_nPrimitives == 0)
            {
                return;
            }

            // The effect's World, fill and TextureTransform must already be set when the pass
            // begins.
            this.m_renderer.Effect.CurrentTechnique.Passes[0].Begin();

            var effect = this.m_renderer.Effect;
            if (effect.TextureEnabled)
            {
                // Texture fills skip the vertex buffer. Their texture coordinates are
                // TextureTransform applied to each pos, offset included, and they are rebuilt on
                // every draw.
                var verts = this.m_verts.Select(v => new VertexPositionTexture(v.pos, Vector2.Transform(new Vector2(v.pos.X, v.pos.Y), effect.TextureTransform))).ToArray();
                this.Device.DrawUserPrimitives(PrimitiveType.TriangleList, verts, 0, this.m_nPrimitives);
            }
            else
            {
                this.Device.VertexDeclaration = this.m_vdecl;
                // The stride is DefaultVertex.Size, which must equal the struct's 24-byte layout.
                this.Device.Vertices[0].SetSource(this.m_vbuff, 0, DefaultVertex.Size);
                this.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, this.m_nPrimitives);
            }

            this.m_renderer.Effect.CurrentTechnique.Passes[0].End();
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            // For an empty shape m_vbuff is null and m_vdecl is null too, so both are skipped
            // together.
            if (this.m_vbuff != null)
            {
                this.m_vbuff.Dispose();
                this.m_vdecl.Dispose();
            }
        }
    }
}
