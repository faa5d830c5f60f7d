/*
 * Builds the GPU vertex buffer for a filled shape. The renderer's tolerance, converted to twips,
 * drives GenerateShapeMesh, which triangulates the paths and passes each triangle to a callback
 * that appends three DefaultVertex entries. The primitive count comes from that vertex list, and
 * the buffer, declaration and renderer reference are set only when at least one triangle came out.
 */
using System.Linq;

namespace SwfSharp.XNA
{
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The shape renderable.
    /// </summary>
    internal class ShapeRenderable : Renderable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeRenderable"/> class.
        /// </summary>
        /// <param name="renderer">
        /// The renderer.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        public ShapeRenderable(Renderer renderer, PathData[] data)
        {
            DefaultVertex[] verts;
            {
                var tmp = new List<DefaultVertex>();

                    // Shape triangles carry zero offsets, so each DefaultVertex position equals
                    // the triangulated point.
                    SwfGeometryHelper.GenerateShapeMesh(
                        data,
                        renderer.Tolerance.Float2Twip(),
                        tri =>
                            {
                                tmp.Add(new DefaultVertex(tri.v1.Position.ToVec3(), tri.v1.Offset.ToVec3()));
                               tmp.Add(new DefaultVertex(tri.v2.Position.ToVec3(), tri.v2.Offset.ToVec3()));
                               tmp.Add(new DefaultVertex(tri.v3.Position.ToVec3(), tri.v3.Offset.ToVec3()));
                            });

                verts = tmp.ToArray();
            }

            // Each triangle adds exactly three vertices, so 12 vertices give 4 primitives.
            this.m_nPrimitives = verts.Length / 3;

            // With no triangles, m_vbuff, m_vdecl, m_renderer and m_verts stay unassigned.
            if (this.m_nPrimitives > 0)
            {
                this.m_renderer = renderer;

                this.m_vdecl = new VertexDeclaration(DefaultVertex.elements);
                this.m_vbuff = new VertexBuffer(this.Device, typeof(DefaultVertex), verts.Length, BufferUsage.WriteOnly);

                this.m_vbuff.SetData(verts);
                this.m_verts = verts;
            }
        }
    }
}
