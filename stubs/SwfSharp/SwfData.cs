// Stands in for the SwfSharp core library's data types (the Flash player SwfSharp.XNA renders for; Xbox name
// SwfSharp360): paths, rectangles, colours, 2-D matrices, colour transforms, gradients and the renderer's contract.
namespace SwfSharp
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A closed or open path: a start point and quadratic Bezier curves, in twips.
    /// </summary>
    public class PathData
    {
        /// <summary>
        /// The start point.
        /// </summary>
        public Point StartPoint;

        /// <summary>
        /// The curves, each from the previous anchor.
        /// </summary>
        public BezierCurve[] BezierCurves;

        public PathData(Point startPoint, BezierCurve[] bezierCurves)
        {
            this.StartPoint = startPoint;
            this.BezierCurves = bezierCurves;
        }

        /// <summary>
        /// A point in twips.
        /// </summary>
        public struct Point
        {
            public int X;

            public int Y;

            public Point(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }

            public static Point operator +(Point a, Point b) => new Point(a.X + b.X, a.Y + b.Y);

            public static Point operator -(Point a, Point b) => new Point(a.X - b.X, a.Y - b.Y);

            public static Point operator -(Point a) => new Point(-a.X, -a.Y);

            public static Point operator *(int s, Point a) => new Point(s * a.X, s * a.Y);

            public static Point operator *(Point a, double s) => new Point((int)Math.Round(a.X * s), (int)Math.Round(a.Y * s));

            /// <summary>
            /// The component-wise product, in doubles (twips squared overflow an int).
            /// </summary>
            public static PointDouble operator *(Point a, Point b) => new PointDouble((double)a.X * b.X, (double)a.Y * b.Y);

            public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;

            public static bool operator !=(Point a, Point b) => !(a == b);

            public static explicit operator PointDouble(Point a) => new PointDouble(a.X, a.Y);

            public override bool Equals(object obj) => obj is Point p && p == this;

            public override int GetHashCode() => HashCode.Combine(this.X, this.Y);

            /// <summary>
            /// The dot product.
            /// </summary>
            public long Dot(Point b) => ((long)this.X * b.X) + ((long)this.Y * b.Y);

            /// <summary>
            /// The z part of the cross product.
            /// </summary>
            public long ScalarCross(Point b) => ((long)this.X * b.Y) - ((long)this.Y * b.X);
        }

        /// <summary>
        /// A point in doubles.
        /// </summary>
        public struct PointDouble
        {
            public double X;

            public double Y;

            public PointDouble(double x, double y)
            {
                this.X = x;
                this.Y = y;
            }

            public static PointDouble operator +(PointDouble a, PointDouble b) => new PointDouble(a.X + b.X, a.Y + b.Y);

            public static PointDouble operator *(PointDouble a, PointDouble b) => new PointDouble(a.X * b.X, a.Y * b.Y);
        }

        /// <summary>
        /// A quadratic Bezier curve from the previous point through Control to Anchor.
        /// </summary>
        public struct BezierCurve
        {
            public Point Control;

            public Point Anchor;

            public BezierCurve(Point control, Point anchor)
            {
                this.Control = control;
                this.Anchor = anchor;
            }

            /// <summary>
            /// Whether the curve from a point is a straight line (its control point lies on the chord).
            /// </summary>
            public bool IsStraight(Point from) => (this.Control - from).ScalarCross(this.Anchor - from) == 0;
        }
    }

    /// <summary>
    /// A rectangle in twips.
    /// </summary>
    public struct Rect
    {
        public int Left;

        public int Right;

        public int Top;

        public int Bottom;

        public Rect(int left, int right, int top, int bottom)
        {
            this.Left = left;
            this.Right = right;
            this.Top = top;
            this.Bottom = bottom;
        }

        public int Width => this.Right - this.Left;

        public int Height => this.Bottom - this.Top;
    }

    /// <summary>
    /// A colour with alpha.
    /// </summary>
    public struct RGBA
    {
        public byte R;

        public byte G;

        public byte B;

        public byte A;

        public RGBA(byte r, byte g, byte b, byte a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }
    }

    /// <summary>
    /// A 2-D affine matrix: x' = ScaleX*x + RotateSkew1*y + TranslateX, y' = RotateSkew0*x + ScaleY*y + TranslateY.
    /// </summary>
    public struct Matrix
    {
        public float ScaleX;

        public float RotateSkew0;

        public float RotateSkew1;

        public float ScaleY;

        public float TranslateX;

        public float TranslateY;

        public static Matrix Identity => new Matrix { ScaleX = 1, ScaleY = 1 };

        /// <summary>
        /// The inverse matrix.
        /// </summary>
        public Matrix Inverse()
        {
            var det = (this.ScaleX * this.ScaleY) - (this.RotateSkew0 * this.RotateSkew1);
            return new Matrix
                {
                    ScaleX = this.ScaleY / det,
                    RotateSkew0 = -this.RotateSkew0 / det,
                    RotateSkew1 = -this.RotateSkew1 / det,
                    ScaleY = this.ScaleX / det,
                    TranslateX = ((this.RotateSkew1 * this.TranslateY) - (this.ScaleY * this.TranslateX)) / det,
                    TranslateY = ((this.RotateSkew0 * this.TranslateX) - (this.ScaleX * this.TranslateY)) / det
                };
        }
    }

    /// <summary>
    /// A colour transform: each channel times its Mult, plus its Add (in 0-255 units).
    /// </summary>
    public struct ColorTransform
    {
        public float MultR, MultG, MultB, MultA;

        public float AddR, AddG, AddB, AddA;

        public static ColorTransform Identity => new ColorTransform { MultR = 1, MultG = 1, MultB = 1, MultA = 1 };
    }

    /// <summary>
    /// One colour stop of a gradient, at Ratio (0-255) along it.
    /// </summary>
    public struct GradientRecord
    {
        public byte Ratio;

        public RGBA Colour;

        public GradientRecord(byte ratio, RGBA colour)
        {
            this.Ratio = ratio;
            this.Colour = colour;
        }
    }

    public enum GradientMode
    {
        Linear, Radial, FocalRadial
    }

    public enum JoinStyle
    {
        Round, Bevel, Miter
    }

    public enum CapStyle
    {
        Round, None, Square
    }

    public enum BlendModes
    {
        Normal, Layer, Multiply, Screen, Lighten, Darken, Difference, Add, Subtract, Invert, Alpha, Erase, Overlay, Hardlight
    }

    /// <summary>
    /// A drawable mesh made by a renderer.
    /// </summary>
    public interface IRenderable : IDisposable
    {
        void Draw();
    }

    /// <summary>
    /// A morph shape mesh made by a renderer.
    /// </summary>
    public interface IMorphRenderable : IDisposable
    {
    }

    /// <summary>
    /// A surface filter.
    /// </summary>
    public interface IFilter
    {
    }

    /// <summary>
    /// A bitmap defined in a movie.
    /// </summary>
    public interface IImageDef
    {
        int Width { get; }

        int Height { get; }

        /// <summary>
        /// The pixels, row by row.
        /// </summary>
        RGBA[] GetBitmapFlat();
    }

    /// <summary>
    /// A bitmap made ready by a renderer.
    /// </summary>
    public interface IImage
    {
        int Width { get; }

        int Height { get; }

        /// <summary>
        /// Makes the image the current fill.
        /// </summary>
        void Apply();
    }

    /// <summary>
    /// What a movie draws through.
    /// </summary>
    public interface IRenderer
    {
        void BeginDraw(Rect StageArea, RGBA StageColour);

        void EndDraw();

        IImage CreateImage(IImageDef data);

        IRenderable CreateShape(PathData[] data);

        IMorphRenderable CreateMorphShape(PathData[] start, PathData[] end);

        IRenderable CreateLine(PathData[] data, uint Width, JoinStyle joins, CapStyle startCap, CapStyle endCap, bool IgnoreClose, float miterLimit);

        void Set(BlendModes BlendMode);

        void Set(Matrix MeshTransform);

        void Set(ColorTransform ColourTransform);

        void Set(IEnumerable<IFilter> SurfaceFilters);

        void SetFill(IImage image, Matrix transform, bool IsClamped, bool PointSampled);

        void SetFill(RGBA solidColour);

        void SetFill(GradientMode mode, Matrix transform, GradientRecord[] records, float focalPoint);

        void MaskPushBegin();

        void MaskPushEnd();

        void MaskPop();
    }

    /// <summary>
    /// A playing movie.
    /// </summary>
    public interface IRoot
    {
        SwfTemplate Definition { get; }

        int CurrentFrame { get; }

        /// <summary>
        /// Advances the movie by some seconds at its frame rate.
        /// </summary>
        void Update(float seconds);

        void Draw();
    }
}
