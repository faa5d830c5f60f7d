using Microsoft.Xna.Framework;

namespace Ixrero
{
    /// <summary> A collision shape placed at a centre point. </summary>
    public abstract class Col
    {
        /// <summary>
        /// The shape's position. Subclasses measure their extents from it.
        /// </summary>
        public Vector3 Centre { get; set; }
    }

    /// <summary> An axis-aligned box: centre and half extents. </summary>
    public class ColAABB : Col
    {
        /// <summary>
        /// Half the size on each axis. For example, a centre X of 10 with a half extent of 2 spans
        /// Left 8 to Right 12.
        /// </summary>
        public Vector3 HalfExtents;

        public ColAABB(Vector3 centre, Vector3 halfExtents)
        {
            Centre = centre;
            HalfExtents = halfExtents;
        }

        /// <summary> The smallest Y </summary>
        public float Top { get { return Centre.Y - HalfExtents.Y; } }
        /// <summary> The largest Y </summary>
        public float Bottom { get { return Centre.Y + HalfExtents.Y; } }
        /// <summary> The smallest X </summary>
        public float Left { get { return Centre.X - HalfExtents.X; } }
        /// <summary> The largest X </summary>
        public float Right { get { return Centre.X + HalfExtents.X; } }
    }

    /// <summary>
    /// A sphere around Centre. ColSimpleShape2D uses its radius to lengthen or shorten its push-out
    /// vector.
    /// </summary>
    public class ColSphere : Col
    {
        public float radius;

        public ColSphere(Vector3 centre, float radius)
        {
            Centre = centre;
            this.radius = radius;
        }
    }

    /// <summary> A line; no collider tests against it yet. </summary>
    public class ColLine : Col
    {
    }
}
