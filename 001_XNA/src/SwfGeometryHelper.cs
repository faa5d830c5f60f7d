namespace SwfSharp.XNA
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The swf geometry helper.
    /// </summary>
    public static class SwfGeometryHelper
    {
        /// <summary>
        /// The calc curve.
        /// </summary>
        /// <param name="a">
        /// The a.
        /// </param>
        /// <param name="b">
        /// The b.
        /// </param>
        /// <param name="c">
        /// The c.
        /// </param>
        /// <param name="lerp">
        /// The lerp.
        /// </param>
        /// <returns>
        /// The <see cref="PathData.Point"/>.
        /// </returns>
        private static PathData.Point CalcCurve(PathData.Point a, PathData.Point b, PathData.Point c, float lerp)
        {
            // These are quadratic Bezier weights and they always sum to 1; at lerp 0.5 they are
            // 0.25, 0.5 and 0.25. The result is truncated to whole units.
            var t0 = (1 - lerp) * (1 - lerp);
            var t1 = lerp * (1 - lerp) * 2;
            var t2 = lerp * lerp;

            return new PathData.Point((int)(a.X * t0 + b.X * t1 + c.X * t2), (int)(a.Y * t0 + b.Y * t1 + c.Y * t2));
        }

        /// <summary>
        /// The Get points.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="toleranceTwips">
        /// The tolerance twips.
        /// </param>
        /// <returns>
        /// The <see cref="PathData.Point"/> array.
        /// </returns>
        public static PathData.Point[] GetPoints(PathData path, int toleranceTwips)
        {
            List<PathData.Point> points = new List<PathData.Point>();
            var currentPoint = path.StartPoint;
            for (var k = 0; k < path.BezierCurves.Length; k++)
            {
                // Each segment contributes its start point and, if curved, interior samples. The
                // last anchor is added after the loop, so a path with no curves yields just its
                // start point.
                points.Add(currentPoint);

                // Calculate the curvature
                if (!path.BezierCurves[k].IsStraight(currentPoint))
                {
                    PathData.PointDouble curvature =
                        (PathData.PointDouble)(2 * path.BezierCurves[k].Control - path.BezierCurves[k].Anchor);
                    // Taken per component, these two steps give (start - 2*control + anchor)
                    // squared, which is the curve's second difference.
                    curvature =
                        currentPoint * (currentPoint - 4 * path.BezierCurves[k].Control + 2 * path.BezierCurves[k].Anchor) +
                        curvature * curvature;

                    // The number of steps per curve is ceil(sqrt(|second difference| /
                    // tolerance)). For example, start (0,0), control (100,0) and anchor (100,100)
                    // give a difference of (-100, 100) with a squared sum of 20000. With tolerance
                    // 10 that is ceil(sqrt(sqrt(200))) = 4, so samples are taken at 0.25, 0.5 and
                    // 0.75.
                    int bez_step = (int)Math.Ceiling(Math.Sqrt(Math.Sqrt((curvature.X + curvature.Y) / (toleranceTwips * toleranceTwips))));
                    float step = 1.0f / bez_step;

                    // l stays below 1, so the anchor is not sampled here; it enters as the next
                    // segment's start or as the final point.
                    for (var l = step; l < 1; l += step)
                    {
                        points.Add(CalcCurve(currentPoint, path.BezierCurves[k].Control, path.BezierCurves[k].Anchor, l));
                    }
                }

                currentPoint = path.BezierCurves[k].Anchor;
            }

            points.Add(currentPoint);

            // The points come out in reverse order, last anchor first.
            return points.Reverse<PathData.Point>().ToArray();
        }

        /// <summary>
        /// The generate line mesh.
        /// </summary>
        /// <param name="paths">
        /// The paths.
        /// </param>
        /// <param name="toleranceTwips">
        /// The tolerance twips.
        /// </param>
        /// <param name="Width">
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
        /// <param name="AddTriangle">
        /// The add triangle.
        /// </param>
        public static void GenerateLineMesh(PathData[] paths, int toleranceTwips, uint Width, JoinStyle joins, CapStyle startCap, CapStyle endCap, bool IgnoreClose, float miterLimit, AddTriangleFunc AddTriangle)
        {
            foreach (var path in paths)
            {
                // Each path is stroked on its own; nothing joins one path to the next.
                GenerateLineMesh(GetPoints(path, toleranceTwips), Width, joins, startCap, endCap, IgnoreClose, miterLimit, AddTriangle);
            }
        }

        /// <summary>
        /// The rotate 90.
        /// </summary>
        /// <param name="point">
        /// The point.
        /// </param>
        /// <returns>
        /// The <see cref="PathData.Point"/>.
        /// </returns>
        private static PathData.Point Rotate90(PathData.Point point)
        {
            // This is a quarter turn: (x, y) becomes (-y, x).
            var tmp = point.X;
            point.X = -point.Y;
            point.Y = tmp;
            return point;
        }

        /// <summary>
        /// The generate line mesh.
        /// </summary>
        /// <param name="points">
        /// The points.
        /// </param>
        /// <param name="Width">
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
        /// <param name="AddTriangle">
        /// The add triangle.
        /// </param>
        public static void GenerateLineMesh(PathData.Point[] points, uint Width, JoinStyle joins, CapStyle startCap, CapStyle endCap, bool IgnoreClose, float miterLimit, AddTriangleFunc AddTriangle)
        {
            TriangleInfo tri = new TriangleInfo();

            for (var i = 1; i < points.Length; i++)
            {
                var norm = Rotate90(points[i] - points[i - 1]);
                // This scales the normal to half the width, so the stroke is Width wide in total.
                // For example, segment (0,0)→(10,0) gives a normal of (0,10) and sqrt(4*100) = 20,
                // so Width 40 gives (0,20).
                norm *= Width / Math.Sqrt((norm.Dot(norm) * 4));

                // Two triangles per segment cover the quad from points[i-1] to points[i], spanning
                // -norm to +norm.
                tri.v1.Position = points[i - 1];
                tri.v1.Offset = -norm;
                tri.v2.Position = points[i];
                tri.v2.Offset = norm;
                tri.v3.Position = points[i - 1];
                tri.v3.Offset = norm;

                AddTriangle(tri);

                tri.v1.Position = points[i];
                tri.v1.Offset = norm;
                tri.v2.Position = points[i - 1];
                tri.v2.Offset = -norm;
                tri.v3.Position = points[i];
                tri.v3.Offset = -norm;

                AddTriangle(tri);
            }
        }

        /// <summary>
        /// The point in triangle.
        /// </summary>
        /// <param name="point">
        /// The point.
        /// </param>
        /// <param name="v0">
        /// The v 0.
        /// </param>
        /// <param name="v1">
        /// The v 1.
        /// </param>
        /// <param name="v2">
        /// The v 2.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool PointInTriangle(PathData.Point point, PathData.Point v0, PathData.Point v1, PathData.Point v2)
        {
            // A test point equal to a triangle corner counts as outside, so repeated or shared
            // vertices do not block an ear.
            if (point == v0 || point == v1 || point == v2)
            {
                return false;
            }

            v1 -= v0;
            v2 -= v0;

            var invDenom = 1.0f / v1.ScalarCross(v2);
            var a = ((point.ScalarCross(v2)) - (v0.ScalarCross(v2))) * invDenom;
            var b = -((point.ScalarCross(v1)) - (v0.ScalarCross(v1))) * invDenom;

            // This is a barycentric test. Because a + b < 1 is strict, points on the v1–v2 edge
            // count as outside.
            return (a >= 0) && (b >= 0) && (a + b < 1);
        }

        /// <summary>
        /// The area of tri.
        /// </summary>
        /// <param name="p1">
        /// The p 1.
        /// </param>
        /// <param name="p2">
        /// The p 2.
        /// </param>
        /// <param name="p3">
        /// The p 3.
        /// </param>
        /// <returns>
        /// The <see cref="float"/>.
        /// </returns>
        private static float AreaOfTri(PathData.Point p1, PathData.Point p2, PathData.Point p3)
        {
            // This is twice the signed area, with no halving. Callers use only its sign and
            // whether it is zero.
            return (p2 - p1).ScalarCross(p3 - p1);
        }

        /// <summary>
        /// The is wound clockwise.
        /// </summary>
        /// <param name="p1">
        /// The p 1.
        /// </param>
        /// <param name="p2">
        /// The p 2.
        /// </param>
        /// <param name="p3">
        /// The p 3.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool IsWoundClockwise(PathData.Point p1, PathData.Point p2, PathData.Point p3)
        {
            return AreaOfTri(p1, p2, p3) > 0;
        }
        private static bool IsWoundClockwise(IEnumerable<PathData.Point> points) {
            // This sums the cross products of consecutive points, and only the sign matters. Fewer
            // than two points give 0, which returns false.
            float area = 0;
            using (var s = points.GetEnumerator()) {
                if (s.MoveNext()) {
                    var p1 = s.Current;
                    while (s.MoveNext()) {
                        var p2 = s.Current;
                        area += p1.ScalarCross(p2);
                        p1 = p2;
                    }
                }
            }
            return area > 0;
        }

        /// <summary>
        /// The generate shape mesh.
        /// </summary>
        /// <param name="paths">
        /// The paths.
        /// </param>
        /// <param name="toleranceTwips">
        /// The tolerance twips.
        /// </param>
        /// <param name="AddTriangle">
        /// The add triangle.
        /// </param>
        public static void GenerateShapeMesh(PathData[] paths, int toleranceTwips, AddTriangleFunc AddTriangle)
        {
            var fixedPaths = new List<IList<PathData.Point>>(paths.Length);
            for (int i = 0; i < paths.Length; i++) {
                var points = SwfGeometryHelper.GetPoints(paths[i], toleranceTwips);
                // All paths are brought to the same winding before ConcatPolygons by reversing the
                // clockwise ones.
                fixedPaths.Add(IsWoundClockwise(points) ? points.Reverse().ToArray() : points);
            }
            GenerateShapeMesh(fixedPaths, AddTriangle);
        }

        public static void GenerateShapeMesh(IEnumerable<IList<PathData.Point>> points, AddTriangleFunc AddTriangle) {
            List<LinkedList<PathData.Point>> conc;
            points.ConcatPolygons(out conc);
            foreach (var path in conc)
            {
                GenerateShapeMesh(path, AddTriangle);
            }
        }

        /// <summary>
        /// The generate shape mesh.
        /// </summary>
        /// <param name="points">
        /// The points.
        /// </param>
        /// <param name="AddTriangle">
        /// The add triangle.
        /// </param>
        public static void GenerateShapeMesh(IEnumerable<PathData.Point> points, AddTriangleFunc AddTriangle)
        {
            TriangleInfo tri = new TriangleInfo();
            // The winding is taken once for the whole polygon, and each corner below is judged
            // against it.
            var isCW = IsWoundClockwise(points);

            tri.v1.Offset = tri.v2.Offset = tri.v3.Offset = new PathData.Point(0, 0);

            // The points are copied so that clipping ears leaves the caller's points untouched.
            var toProcess = new LinkedList<PathData.Point>(points);
            var processNode = toProcess.First;
            var finalNode = toProcess.Last;

            // Ear clipping runs until fewer than three points remain or a full pass finds no ear.
            while (toProcess.Count > 2)
            {
                tri.v1.Position = processNode.Value;
                tri.v2.Position = processNode.NextLooped().Value;
                tri.v3.Position = processNode.NextLooped().NextLooped().Value;
                float area = AreaOfTri(tri.v1.Position, tri.v2.Position, tri.v3.Position);

                // A corner with the polygon's own winding is convex. A zero-area corner is
                // collinear or doubled, so it is removed without emitting a triangle.
                if (((area > 0) == isCW) || area == 0) // non convex vertex = bad
                {
                    // check the rest of the polygon, to make sure all points are outside of this convex polygon
                    var isEar = true;

                    if (area != 0)
                    {
                        // This checks every other vertex, from the one after the triangle round to
                        // processNode.
                        for (var test = processNode.NextLooped().NextLooped().NextLooped(); test != processNode; test = test.NextLooped())
                        {
                            if (PointInTriangle(test.Value, tri.v1.Position, tri.v2.Position, tri.v3.Position))
                            {
                                isEar = false;
                                break;
                            }
                        }
                    }

                    if (isEar)
                    {
                        // good vertex!
                        finalNode = processNode.PrevLooped();

                        // finalNode moves to the vertex before processNode, so after each removal
                        // a full pass must fail again before giving up. The middle vertex is
                        // removed while processNode stays put, so the next triangle starts at the
                        // same vertex.
                        toProcess.Remove(processNode.NextLooped());

                        if (area == 0)
                        {
                            // don't bother drawing if it's 2 degress or 0 degrees
                            continue;
                        }

                        AddTriangle(tri);
                        continue;
                    }
                }

                // A full pass since the last ear found none, so the remaining vertices are left
                // untriangulated.
                if (finalNode == processNode)
                {
                    break;
                }

                processNode = processNode.NextLooped();
            }
        }

        #region Delegates

        /// <summary>
        /// The add triangle func.
        /// </summary>
        /// <param name="triangle">
        /// The triangle.
        /// </param>
        public delegate void AddTriangleFunc(TriangleInfo triangle);
        #endregion

        #region Structures

        /// <summary>
        /// The triangle info.
        /// </summary>
        public struct TriangleInfo
        {
            /// <summary>
            /// The V 1.
            /// </summary>
            public VertexInfo v1;

            /// <summary>
            /// The V 2.
            /// </summary>
            public VertexInfo v2;

            /// <summary>
            /// The V 3.
            /// </summary>
            public VertexInfo v3;
        }

        /// <summary>
        /// The vertex info.
        /// </summary>
        public struct VertexInfo
        {
            /// <summary>
            /// The position.
            /// </summary>
            public PathData.Point Position;

            /// <summary>
            /// The offset.
            /// </summary>
            public PathData.Point Offset;
        }
        #endregion
    }
}
