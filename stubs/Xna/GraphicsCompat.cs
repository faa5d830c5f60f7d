// Stands in for XNA 3.1 graphics members MonoGame 3.8 lacks: GraphicsDevice.RenderState, VertexDeclaration,
// Vertices[i].SetSource and DrawUserPrimitives<T> for plain structs; Effect/EffectPass Begin/End/CommitChanges;
// SpriteBatch.Begin(SpriteBlendMode). Each hands the work on to MonoGame's own calls.
namespace Microsoft.Xna.Framework.Graphics
{
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// XNA 3.1 sprite blending modes.
    /// </summary>
    public enum SpriteBlendMode
    {
        None, AlphaBlend, Additive
    }

    /// <summary>
    /// One XNA 3.1 vertex stream of a device (MonoGame binds stream 0 through SetVertexBuffer).
    /// </summary>
    public class VertexStream
    {
        /// <summary>
        /// The device.
        /// </summary>
        private readonly GraphicsDevice m_device;

        internal VertexStream(GraphicsDevice device)
        {
            this.m_device = device;
        }

        /// <summary>
        /// Binds a vertex buffer, starting offsetInBytes into it.
        /// </summary>
        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            this.m_device.SetVertexBuffer(vertexBuffer, offsetInBytes / vertexStride);
        }
    }

    /// <summary>
    /// The XNA 3.1 vertex streams of a device.
    /// </summary>
    public class VertexStreamCollection
    {
        /// <summary>
        /// The stream 0.
        /// </summary>
        private readonly VertexStream m_stream;

        internal VertexStreamCollection(GraphicsDevice device)
        {
            this.m_stream = new VertexStream(device);
        }

        /// <summary>
        /// Gets a stream; MonoGame's SetVertexBuffer serves stream 0 only.
        /// </summary>
        public VertexStream this[int index]
        {
            get
            {
                if (index != 0)
                {
                    throw new System.NotSupportedException("Only vertex stream 0 is supported.");
                }

                return this.m_stream;
            }
        }
    }

    /// <summary>
    /// XNA 3.1 members added to MonoGame's graphics classes.
    /// </summary>
    public static class GraphicsCompat
    {
        /// <summary>
        /// The vertex declaration and streams set on each device.
        /// </summary>
        private static readonly ConditionalWeakTable<GraphicsDevice, VertexDeclaration> s_declarations = new ConditionalWeakTable<GraphicsDevice, VertexDeclaration>();
        private static readonly ConditionalWeakTable<GraphicsDevice, VertexStreamCollection> s_streams = new ConditionalWeakTable<GraphicsDevice, VertexStreamCollection>();

        /// <summary>
        /// The pass between its Begin and End, which CommitChanges applies again.
        /// </summary>
        [System.ThreadStatic]
        private static EffectPass s_activePass;

        extension(GraphicsDevice device)
        {
            /// <summary>
            /// Gets the device's XNA 3.1 render state.
            /// </summary>
            public RenderState RenderState => RenderState.For(device);

            /// <summary>
            /// Gets or sets the vertex declaration DrawUserPrimitives uses for plain structs.
            /// </summary>
            public VertexDeclaration VertexDeclaration
            {
                get => s_declarations.TryGetValue(device, out var declaration) ? declaration : null;
                set => s_declarations.AddOrUpdate(device, value);
            }

            /// <summary>
            /// Gets the device's vertex streams.
            /// </summary>
            public VertexStreamCollection Vertices => s_streams.GetValue(device, d => new VertexStreamCollection(d));

            /// <summary>
            /// Draws vertices of a plain struct type laid out by the device's VertexDeclaration.
            /// </summary>
            public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
            {
                device.DrawUserPrimitives(primitiveType, vertexData, vertexOffset, primitiveCount, device.VertexDeclaration);
            }
        }

        extension(Effect effect)
        {
            /// <summary>
            /// Begins the current technique; MonoGame needs nothing until a pass is applied.
            /// </summary>
            public void Begin()
            {
            }

            /// <summary>
            /// Ends the current technique.
            /// </summary>
            public void End()
            {
                s_activePass = null;
            }

            /// <summary>
            /// Applies parameters changed inside a pass by applying the pass again.
            /// </summary>
            public void CommitChanges()
            {
                if (s_activePass != null && effect.CurrentTechnique.Passes.Contains(s_activePass))
                {
                    s_activePass.Apply();
                }
            }
        }

        extension(EffectPass pass)
        {
            /// <summary>
            /// Begins the pass: applies it to the device.
            /// </summary>
            public void Begin()
            {
                s_activePass = pass;
                pass.Apply();
            }

            /// <summary>
            /// Ends the pass.
            /// </summary>
            public void End()
            {
                s_activePass = null;
            }
        }

        extension(SpriteBatch batch)
        {
            /// <summary>
            /// Begins a batch with an XNA 3.1 blend mode (MonoGame's content is premultiplied, so AlphaBlend is BlendState.AlphaBlend).
            /// </summary>
            public void Begin(SpriteBlendMode blendMode)
            {
                batch.Begin(SpriteSortMode.Deferred, blendMode == SpriteBlendMode.Additive ? BlendState.Additive : blendMode == SpriteBlendMode.None ? BlendState.Opaque : BlendState.AlphaBlend);
            }
        }
    }
}
