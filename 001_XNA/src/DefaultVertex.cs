namespace SwfSharp.XNA
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The default vertex.
    /// </summary>
    internal struct DefaultVertex : IVertexType
    {
        /// <summary>
        /// The size.
        /// </summary>
        public const int Size = 24;

        /// <summary>
        /// The pos.
        /// </summary>
        public Vector3 pos;

        /// <summary>
        /// The offset.
        /// </summary>
        public Vector3 offset;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultVertex"/> struct.
        /// </summary>
        /// <param name="Position">
        /// The position.
        /// </param>
        /// <param name="Offset">
        /// The offset.
        /// </param>
        public DefaultVertex(Vector3 Position, Vector3 Offset)
        {
            // The offset is baked into pos, so the buffer position is already displaced. For
            // example, position (10, 0, 0) with offset (0, 5, 0) stores pos (10, 5, 0). The raw
            // offset is kept as the second field.
            this.pos = Position + Offset;
            this.offset = Offset;
        }

        /// <summary>
        /// The elements.
        /// </summary>
        public static VertexElement[] elements = new[]
            {
                new VertexElement(
                                  0,
                                  VertexElementFormat.Vector3,
                                  VertexElementUsage.Position,
                                  0),
                new VertexElement(
                                  12,
                                  VertexElementFormat.Vector3,
                                  VertexElementUsage.TextureCoordinate,
                                  0),
            };

        /// <summary>
        /// The vertex declaration made from the elements.
        /// </summary>
        private static readonly VertexDeclaration declaration = new VertexDeclaration(elements);

        /// <summary>
        /// This declaration is built once from elements and shared. Its layout of two Vector3s at
        /// byte offsets 0 and 12 must match the field order and Size (24).
        /// </summary>
        VertexDeclaration IVertexType.VertexDeclaration
        {
            get
            {
                return declaration;
            }
        }
    }
}
