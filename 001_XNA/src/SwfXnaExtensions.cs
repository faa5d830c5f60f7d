namespace SwfSharp.XNA
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Conversions between SwfSharp and XNA types, and polygon helpers.
    /// </summary>
    public static class SwfXnaExtensions
    {
        /// <summary>
        /// Pixels to twips.
        /// </summary>
        public static int Float2Twip(this float pixels)
        {
            // There are 20 twips to a pixel. Math.Round sends midpoints to the even integer, so
            // 0.125 px (2.5 twips) gives 2.
            return (int)Math.Round(pixels * 20);
        }

        /// <summary>
        /// The point as a vector.
        /// </summary>
        public static Vector3 ToVec3(this PathData.Point point)
        {
            return new Vector3(point.X, point.Y, 0);
        }

        /// <summary>
        /// The colour as an XNA colour.
        /// </summary>
        public static Color ToXna(this RGBA colour)
        {
            return new Color(colour.R, colour.G, colour.B, colour.A);
        }

        /// <summary>
        /// The 2-D matrix as an XNA (row vector) matrix.
        /// </summary>
        public static Matrix ToXna(this SwfSharp.Matrix m)
        {
            // Row-vector layout: x' = x*ScaleX + y*RotateSkew1 + TranslateX, and y' =
            // x*RotateSkew0 + y*ScaleY + TranslateY.
            return new Matrix(m.ScaleX, m.RotateSkew0, 0, 0, m.RotateSkew1, m.ScaleY, 0, 0, 0, 0, 1, 0, m.TranslateX, m.TranslateY, 0, 1);
        }

        /// <summary>
        /// The XNA colour as a SwfSharp colour.
        /// </summary>
        public static RGBA ToSwf(this Color colour)
        {
            return new RGBA(colour.R, colour.G, colour.B, colour.A);
        }

        /// <summary>
        /// The next node, the first after the last.
        /// </summary>
        public static LinkedListNode<T> NextLooped<T>(this LinkedListNode<T> node)
        {
            // In a single-node list this returns the same node.
            return node.Next ?? node.List.First;
        }

        /// <summary>
        /// The previous node, the last before the first.
        /// </summary>
        public static LinkedListNode<T> PrevLooped<T>(this LinkedListNode<T> node)
        {
            return node.Previous ?? node.List.Last;
        }

        /// <summary>
        /// Joins contours into simple polygons: by the even-odd rule a contour inside an odd number of others is a
        /// hole, and each hole is cut into the contour around it along a bridge from its rightmost point to the
        /// nearest outer point the bridge reaches without crossing an edge, walked against the outer's winding.
        /// </summary>
        public static void ConcatPolygons(this IEnumerable<IList<PathData.Point>> polygons, out List<LinkedList<PathData.Point>> result)
        {
            // A repeated closing point is dropped, and rings left with fewer than three points are
            // skipped.
            var rings = polygons.Select(p => p.Count > 1 && p[0] == p[p.Count - 1] ? p.Take(p.Count - 1).ToList() : p.ToList()).Where(p => p.Count > 2).ToList();
            // Depth is tested only at each ring's first point, so contours must not cross one
            // another.
            var depth = rings.Select(r => rings.Count(o => o != r && Contains(o, r[0]))).ToList();
            result = new List<LinkedList<PathData.Point>>();

            for (var i = 0; i < rings.Count; i++)
            {
                // Rings at odd depth are holes; each is spliced in by the ring around it.
                if (depth[i] % 2 != 0)
                {
                    continue;
                }

                var outer = new LinkedList<PathData.Point>(rings[i]);
                // These are the holes one level deeper whose first point lies inside this ring,
                // rightmost first. Bridges from later holes may therefore end on points of holes
                // already spliced in.
                var holes = rings.Where((h, j) => depth[j] == depth[i] + 1 && Contains(rings[i], h[0])).OrderByDescending(h => h.Max(p => p.X)).ToList();
                foreach (var hole in holes)
                {
                    // If several points share the greatest x, the first of them is used.
                    var m = hole.IndexOf(hole.OrderByDescending(p => p.X).First());
                    LinkedListNode<PathData.Point> bridge = null;
                    // If no outer point is reachable without a crossing, bridge stays null and
                    // AddAfter throws.
                    var best = long.MaxValue;
                    var ring = outer.ToList();
                    for (var node = outer.First; node != null; node = node.Next)
                    {
                        var d = (node.Value - hole[m]).Dot(node.Value - hole[m]);
                        if (d < best && !Crosses(hole[m], node.Value, ring, holes))
                        {
                            best = d;
                            bridge = node;
                        }
                    }

                    var step = Math.Sign(Area(hole)) == Math.Sign(Area(rings[i])) ? -1 : 1;
                    var at = bridge;
                    for (var k = 0; k <= hole.Count; k++)
                    {
                        // C# % keeps the dividend's sign, so adding Count and taking % again maps
                        // -1 to Count - 1.
                        at = outer.AddAfter(at, hole[(((m + (step * k)) % hole.Count) + hole.Count) % hole.Count]);
                    }

                    outer.AddAfter(at, bridge.Value);
                }

                result.Add(outer);
            }
        }

        /// <summary>
        /// Twice the signed area of a ring.
        /// </summary>
        private static long Area(IList<PathData.Point> ring)
        {
            long area = 0;
            for (var i = 0; i < ring.Count; i++)
            {
                area += ring[i].ScalarCross(ring[(i + 1) % ring.Count]);
            }

            return area;
        }

        /// <summary>
        /// Whether a point lies inside a ring (even-odd rule).
        /// </summary>
        private static bool Contains(IList<PathData.Point> ring, PathData.Point p)
        {
            var inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                // This casts a ray to the right. The half-open Y test counts a vertex on the ray
                // once and guarantees the two Ys differ, so the divisor is nonzero. The double
                // cast avoids integer division.
                if ((ring[i].Y > p.Y) != (ring[j].Y > p.Y) && p.X < ring[i].X + ((double)(ring[j].X - ring[i].X) * (p.Y - ring[i].Y) / (ring[j].Y - ring[i].Y)))
                {
                    inside = !inside;
                }
            }

            return inside;
        }

        /// <summary>
        /// Whether the segment a-b crosses an edge of any ring, other than at their ends.
        /// </summary>
        private static bool Crosses(PathData.Point a, PathData.Point b, IList<PathData.Point> outer, IEnumerable<IList<PathData.Point>> holes)
        {
            foreach (var ring in holes.Prepend(outer))
            {
                for (var i = 0; i < ring.Count; i++)
                {
                    var c = ring[i];
                    var d = ring[(i + 1) % ring.Count];
                    // The sign tests are strict: touching at an end or running collinear gives
                    // zero and does not count as a crossing, so a bridge may end on a vertex.
                    if (Math.Sign((d - c).ScalarCross(a - c)) * Math.Sign((d - c).ScalarCross(b - c)) < 0 &&
                        Math.Sign((b - a).ScalarCross(c - a)) * Math.Sign((b - a).ScalarCross(d - a)) < 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
