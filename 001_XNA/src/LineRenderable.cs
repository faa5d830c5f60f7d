using System.Collections.Generic;

namespace SwfSharp.XNA
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The line renderable.
    /// </summary>
    internal class LineRenderable : Renderable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LineRenderable"/> class.
        /// </summary>
        /// <param name="renderer">
        /// The renderer.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="width">
        /// The width.
        /// </param>
        /// <param name="joins">
        /// The joins.
        /// </param>
        /// <param name="startCap">
        /// The start cap.
        /// </param>
        /// <param name="endCap">
        /// The end cap.
        /// </param>
        /// <param name="IgnoreClose">
        /// The ignore close.
        /// </param>
        /// <param name="miterLimit">
        /// The miter limit.
        /// </param>
        public LineRenderable(Renderer renderer, PathData[] data, uint width, JoinStyle joins, CapStyle startCap, CapStyle endCap, bool IgnoreClose, float miterLimit)
        {
            DefaultVertex[] verts;
            {
                var tmp = new List<DefaultVertex>();

                // Each triangle the helper reports becomes three vertices, added in order, so
                // verts.Length is always a multiple of 3.
                SwfGeometryHelper.GenerateLineMesh(
                    data,
                    renderer.Tolerance.Float2Twip(),
                    width,
                    joins,
                    startCap,
                    endCap,
                    IgnoreClose,
                    miterLimit,
                    tri =>
                        {
                            tmp.Add(new DefaultVertex(tri.v1.Position.ToVec3(), tri.v1.Offset.ToVec3()));
                            tmp.Add(new DefaultVertex(tri.v2.Position.ToVec3(), tri.v2.Offset.ToVec3()));
                            tmp.Add(new DefaultVertex(tri.v3.Position.ToVec3(), tri.v3.Offset.ToVec3()));
                        });

                verts = tmp.ToArray();
            }

            // This is the exact triangle count; for example, 72 vertices give 24 triangles.
            this.m_nPrimitives = verts.Length / 3;

            // This must be set before m_vbuff is created, because Device reads the graphics device
            // through m_renderer.
            this.m_renderer = renderer;

            this.m_vdecl = new VertexDeclaration(DefaultVertex.elements);
            this.m_vbuff = new VertexBuffer(this.Device, typeof(DefaultVertex), verts.Length, BufferUsage.WriteOnly);

            this.m_vbuff.SetData(verts);
            // The vertices are kept on the CPU because a texture fill rebuilds its vertices from
            // these positions on every Draw.
            this.m_verts = verts;
        }
    }
}
