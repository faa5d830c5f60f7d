using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Ixrero
{
    /// <summary>
    /// Collider class, allows polygons using any number of points to act in the Ixrero engine.
    /// </summary>
    public class ColSimpleShape2D : Col
    {
        /// <summary>
        /// Solid reports points inside, Empty reports points outside, and Boundary never reports a
        /// hit and keeps its outline open. In every case proj still gives the push from the nearest
        /// edge.
        /// </summary>
        public enum ShapeType
        {
            Solid,
            Empty,
            Boundary
        }

        /// <summary>
        /// Only Top, Bottom, Left and Right add this offset to the point-based bounds.
        /// </summary>
        Vector2 centre;
        ColAABB bounds;
        ShapeType type;
        /// <summary>
        /// Twice the signed area of the whole outline, taken before subdivision. Its sign fixes the
        /// winding used by every later test.
        /// </summary>
        float totalDeterminant;
        /// <summary>
        /// The point count before subdivision, used here only as list capacity.
        /// </summary>
        int totalPoints;

        /// <summary> The smallest Y in the shape </summary>
        public float Top
        {
            get { return bounds.Top + centre.Y; }
        }

        /// <summary> The largest Y in the shape </summary>
        public float Bottom
        {
            get { return bounds.Bottom + centre.Y; }
        }

        /// <summary> The smallest X in the shape </summary>
        public float Left
        {
            get { return bounds.Left + centre.X; }
        }

        /// <summary> The largest X in the shape </summary>
        public float Right
        {
            get { return bounds.Right + centre.X; }
        }

        /// <summary> The smallest Z in the shape </summary>
        public float Front
        {
            get { return float.MinValue; }
        }

        /// <summary> The largest Z in the shape </summary>
        public float Back
        {
            get { return float.MaxValue; }
        }

        /// <summary> Set the centre point of the shape </summary>
        public Vector3 Centre
        {
            get
            {
                return new Vector3(centre, 0);
            }

            set
            {
                centre.X = value.X;
                centre.Y = value.Y;
            }
        }

        /// <summary> Sets the collision type. This method is recomended over accessing shapeType directly as it will cause all nested collision shapes to also change type </summary>
        public ShapeType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
                foreach (KeyValuePair<int, ColSimpleShape2D> subC in subCollisions)
                    subC.Value.Type = type;
            }
        }

        /// <summary> Returns an array of verticies that can be turned into a linestrip for drawing purposes </summary>
        public Vector2[] LineStrip
        {
            get
            {
                int pointIdx = 0;
                List<Vector2> verticies = new List<Vector2>(totalPoints);
                foreach (KeyValuePair<int, ColSimpleShape2D> subC in subCollisions)
                {
                    while (pointIdx < subC.Key)
                        verticies.Add(lineStrip[pointIdx++]);

                    // This sets the field, not the property, so the sub-shape's strip comes back
                    // open and its own sub-shapes keep their type. It is restored below.
                    subC.Value.type = ShapeType.Boundary;
                    Vector2[] subLS = subC.Value.LineStrip;
                    // The first and last points are the parent vertices on either side of the
                    // notch, which this strip already holds.
                    for(int i = 1; i < subLS.Length - 1; ++i)
                        verticies.Add(subLS[i]);
                    subC.Value.type = type;
                }
                while (pointIdx < lineStrip.Count)
                    verticies.Add(lineStrip[pointIdx++]);

                // This reads as type != Boundary. Closed shapes repeat the first point to finish
                // the loop.
                if (type == ShapeType.Boundary == false)
                    verticies.Add(verticies[0]);

                return verticies.ToArray();
            }
        }

        /// <summary> Returns true if the linestrip is clockwise </summary>
        public bool LineStripIsClockwise
        {
            get { return totalDeterminant < 0; }
        }

        /// <summary> points between the indeces of the lines that the sub collisions cover </summary>
        List<Vector2> lineStrip = new List<Vector2>();

        /// <summary> nested simpleshape collisions covering the concave parts of the shape </summary>
        Dictionary<int, ColSimpleShape2D> subCollisions = new Dictionary<int, ColSimpleShape2D>();

        /// <summary>
        /// Allows you to pass points that will be used to build a polygon
        /// Note that repeated lines with identical points will be removed
        /// </summary>
        /// <param name="shapeType"> The collision-type of the collider - Solid, Empty or Boundary </param>
        /// <param name="points"> Any enumerable value containing Vector2's </param>
        public ColSimpleShape2D(ShapeType shapeType, IEnumerable<Vector2> points)
        {
            Vector3 minVec = new Vector3(float.MaxValue, float.MaxValue, 0);
            Vector3 maxVec = new Vector3(float.MinValue, float.MinValue, 0);

            type = shapeType;
            Vector2 lastPt = new Vector2(float.NaN, float.NaN);
            foreach (Vector2 pt in points)
            {
                if (lineStrip.Count > 0)
                {
                    // Consecutive repeated points are dropped so that no edge has zero length.
                    if (lineStrip[lineStrip.Count - 1] == pt)
                        continue;
                }
                if (pt == lastPt)
                    continue;

                lastPt = pt;
                lineStrip.Add(pt);

                if (pt.X < minVec.X)
                    minVec.X = pt.X;
                if (pt.X > maxVec.X)
                    maxVec.X = pt.X;
                if (pt.Y < minVec.Y)
                    minVec.Y = pt.Y;
                if (pt.Y > maxVec.Y)
                    maxVec.Y = pt.Y;
            }

            // The outline is stored open, so a closing point equal to the first is removed. At
            // least one point is needed, or this indexing throws.
            if (lineStrip[0] == lineStrip[lineStrip.Count - 1])
                lineStrip.RemoveAt(lineStrip.Count - 1);

            totalPoints = lineStrip.Count;

            // This must come before SubDivide, which reads the winding from totalDeterminant.
            totalDeterminant = CalculateTotalDeterminant(lineStrip);

            SubDivide();

            // The bounds come from every kept point, so parts moved into sub-shapes are still
            // covered.
            bounds = new ColAABB((maxVec + minVec) / 2, (maxVec - minVec) / 2);
        }

        /// <summary> Internal, returns the scalar cross product of two vectors </summary>
        static float ScalarCross(Vector2 a, Vector2 b)
        {
            // Positive when b turns counter-clockwise from a, negative when it turns clockwise,
            // and zero when they are parallel.
            return a.X * b.Y - b.X * a.Y;
        }

        /// <summary> Internal, calculates the total determinant of the line strip </summary>
        static float CalculateTotalDeterminant(IList<Vector2> points)
        {
            // Shoelace sum. For the square (0,0),(1,0),(1,1),(0,1) the terms are 0+0+1+1 = 2,
            // twice its area, and positive, so the square is not clockwise.
            float tot = 0;
            Vector2 lastPt = points[points.Count - 1];
            for (int i = 0; i < points.Count; ++i)
            {
                tot += ScalarCross(lastPt, points[i]);
                lastPt = points[i];
            }

            return tot;
        }

        /// <summary>
        /// Wraps by one step only: max+1 gives min and min-1 gives max. Callers only ever step by
        /// one.
        /// </summary>
        static int Wrap(int val, int min, int max)
        {
            if (val < min)
                return max;
            if (val > max)
                return min;
            return val;
        }

        /// <summary> Internal, returns true if all the other points lie to one side of a specified line </summary>
        bool AllPointsOnOneSide(Vector2 lineStart, Vector2 lineEnd)
        {
            Vector2 line = lineEnd - lineStart;
            float crossVal = ScalarCross(line, lineStrip[0] - lineStart);
            bool isNeg = crossVal < 0;
            for (int i = 1; i < lineStrip.Count; ++i)
            {
                float pointCrossVal = ScalarCross(line, lineStrip[i] - lineStart);
                // Points on the line, including its own ends, give zero and are ignored. The first
                // non-zero side becomes the reference, and an all-collinear outline returns true.
                if (crossVal == 0)
                {
                    crossVal = pointCrossVal;
                    isNeg = crossVal < 0;
                }
                if ((pointCrossVal < 0) != isNeg && pointCrossVal != 0)
                    return false;
            }
            return true;
        }

        /// <summary> Internal, returns true if the point at idx lies on the convex portion of the shape </summary>
        bool IsOnOutside(int idx)
        {
            Vector2 line_begin = lineStrip[idx];
            // Tries the line from idx to every other vertex once. If any such line has the whole
            // outline on one side, idx is a convex-hull vertex.
            for (int next = Wrap(idx + 1, 0, lineStrip.Count - 1); next != idx; next = Wrap(next + 1, 0, lineStrip.Count - 1))
                if (AllPointsOnOneSide(line_begin, lineStrip[next]))
                    return true;
            return false;
        }

        /// <summary> Internal, returns true if the point causes concavity. This is used by the subdivision system to pick the extent of the nested collision-shapes </summary>
        bool PointCausesConcavity(int idx)
        {
            bool isClockWise = totalDeterminant < 0;

            int prev = Wrap(idx - 1, 0, lineStrip.Count - 1);
            Vector2 line_begin = lineStrip[idx];
            Vector2 line = lineStrip[prev] - line_begin;
            for (int next = Wrap(idx + 1, 0, lineStrip.Count - 1); next != prev; next = Wrap(next + 1, 0, lineStrip.Count - 1))
            {
                float scalarCrossMag = ScalarCross(line, lineStrip[next] - line_begin);
                // True if any vertex lies strictly on the winding side of the line from idx toward
                // prev.
                bool causesConcavity = ((scalarCrossMag < 0) == isClockWise && scalarCrossMag != 0);
                if (causesConcavity)
                    return true;
            }

            return false;
        }

        /// <summary> Internal, the subdivision system allows the support of concave collision-shapes. </summary>
        void SubDivide()
        {
            int actualBegin_idx = 0;

            // The vertex before actualBegin_idx. It starts at the last index so the wrap is right
            // when vertex 0 is already on the hull.
            int begin_idx = lineStrip.Count - 1;
                        
            while (IsOnOutside(actualBegin_idx) == false)
            {
                begin_idx = actualBegin_idx;
                ++actualBegin_idx;
            }

            int idx = actualBegin_idx;

            while (idx < lineStrip.Count)
            {
                if (IsOnOutside(idx) == false)
                {
                    List<Vector2> verticies = new List<Vector2>();
                    verticies.Add(lineStrip[begin_idx]);

                    // Moves the notch's vertices into the sub-shape while they keep the outline
                    // concave. Each removal shifts the next vertex down to idx.
                    do
                    {
                        verticies.Add(lineStrip[idx]);
                        lineStrip.RemoveAt(idx);
                    } while (idx < lineStrip.Count && PointCausesConcavity(idx));

                    if (idx < lineStrip.Count)
                        verticies.Add(lineStrip[idx]);
                    else
                    {
                        // The notch runs past the end, so it is closed with the leading vertices.
                        // Those before actualBegin_idx now lie inside the sub-shape and are
                        // removed.
                        for (int i = 0; i <= actualBegin_idx || i == 0; ++i)
                            verticies.Add(lineStrip[i]);
                        if(actualBegin_idx > 0)
                            lineStrip.RemoveRange(0, actualBegin_idx);

                    }

                    // The key is the post-removal index of the vertex that ends the edge this
                    // sub-shape replaces. In the wrap case it equals the new Count, which
                    // Collision uses for the closing edge. The sub-shape subdivides itself in
                    // turn.
                    subCollisions[idx - actualBegin_idx] = new ColSimpleShape2D(type, verticies);
                }
                begin_idx = idx;
                ++idx;
            }
        }

        static Vector2 GetNearestPointOnLine(Vector2 pt, Vector2 p1, Vector2 p2)
        {
            Vector2 normLine = p2 - p1;
            Vector2 ptLine = pt - p1;
            float length = normLine.Length();
            normLine = normLine / length;
            float t = Vector2.Dot(normLine, ptLine);
            // The projection is clamped to the segment. For example, p1 (0,0), p2 (4,0) and pt
            // (6,3) give t 6, clamped to 4, so the result is (4,0).
            t = Math.Min(Math.Max(t, 0.0f), length);
            return p1 + normLine * t;
        }

        /// <summary> Checks if a point is within the polygon collider </summary>
        public bool Collision(Vector2 point, out Vector2 proj)
        {
            return Collision(point, out proj, false);
        }

        public bool Collision(Vector3 point, out Vector3 proj)
        {
            Vector2 _proj;
            bool result = Collision(new Vector2(point.X, point.Y), out _proj, false);
            // Z is dropped, so proj always has Z 0.
            proj = new Vector3(_proj.X, _proj.Y, 0);
            return result;
        }

        /// <summary> Internal, calculates collisions to will recurse into sub collisions and interpret the values globally </summary>
        bool Collision(Vector2 point, out Vector2 proj, bool isSubCollision)
        {
            bool isClockWise = LineStripIsClockwise;

            bool closed = true;
            float projLenSquared = float.MaxValue;

            proj = Vector2.Zero;

            Vector2 lastPt = lineStrip[lineStrip.Count - 1];
            Vector2 pt;

            // idx equals i except on the first edge (last to first), which uses Count to match the
            // wrap-around key from SubDivide.
            for (int i = 0, idx = lineStrip.Count; i < lineStrip.Count; lastPt = pt, idx = ++i)
            {
                pt = lineStrip[i];

                Vector2 ptLine = pt - lastPt;
                Vector2 point_line = point - lastPt;

                // The point counts as inside only if it lies on the winding side of every edge.
                bool newClosed = ScalarCross(ptLine, point_line) < 0.0f;
                closed = closed && (newClosed == isClockWise);

                ColSimpleShape2D subCollision;
                bool hasSubCollision = subCollisions.TryGetValue(idx, out subCollision);
                if (hasSubCollision)
                {
                    Vector2 subProj;
                    bool subCollided = subCollision.Collision(point, out subProj, true);
                    float subProjLenSquared = subProj.LengthSquared();
                    // A sub-shape changes closed only when its boundary is the nearest found so
                    // far. A point inside a Solid shape's notch is outside the shape, and Empty
                    // inverts this.
                    if (subProjLenSquared < projLenSquared)
                    {
                        switch (type)
                        {
                            case ShapeType.Solid:
                                closed = closed && !subCollided;
                                break;
                            case ShapeType.Empty:
                                closed = closed && subCollided;
                                break;
                        }

                        proj = subProj;
                        projLenSquared = subProjLenSquared;
                    }
                }
                else
                    if (i > 0 || (type != ShapeType.Boundary && isSubCollision == false))
                    {
                        // Runs from the nearest edge point to the point. The shortest one is kept.
                        Vector2 ptProj = point - GetNearestPointOnLine(point, lastPt, pt);
                        float ptProjLen2 = ptProj.LengthSquared();
                        if (ptProjLen2 < projLenSquared)
                        {
                            proj = ptProj;
                            projLenSquared = ptProjLen2;
                        }
                    }
            }

            switch (type)
            {
                case ShapeType.Boundary:
                    // Boundary never reports a hit, so callers use only proj.
                    return false;
                case ShapeType.Solid:
                    return closed;
                case ShapeType.Empty:
                    return !closed;
            }
            throw new Exception("Unhandled ShapeType: " + type);
        }

        public bool Collision(Col col, out Vector3 proj)
        {
            if (col is ColSphere)
            {
                ColSphere sphere = col as ColSphere;
                bool collides = Collision(col.Centre, out proj);
                float len = proj.Length();
                // Grows the push by the radius when the centre is inside and shrinks it otherwise.
                // For example, a centre 3 outside with radius 5 gives -2: a hit, with proj flipped
                // to length 2.
                float newLen = collides ? len + sphere.radius : len - sphere.radius;
                proj = proj * (newLen / len);
                return newLen < 0 ? true : collides;
            }
            if (col is ColLine)
            {
                throw new Exception("Not implemented yet, shouldn't be too hard to implement");
            }
            if (col is ColAABB)
            {
                throw new Exception("Not implemented yet, shouldn't be too hard to implement");
            }
            if (col is ColSimpleShape2D)
            {
                throw new Exception("Slightly too complex for now, shouldn't be TOO hard to implement, just calulating the projection vector could be a little hard!");
            }
            throw new Exception("Unknown collidable type!");
        }
    }
}
