/*
 * Tests the SwfSharp.XNA renderer in stages: triangle meshes from SwfGeometryHelper, then Renderer
 * output into a small target, then a whole SWF movie built in memory. Paths are built in twips by
 * Polygon and Square. Meshes are checked by summing triangle areas, and pixels by indexing row *
 * 64 + column. The GPU tests share CreateGame, and Render for single draws, using a
 * Depth24Stencil8 format on the device and every render target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwfSharp;
using SwfSharp.XNA;
using Xunit;

namespace BlastOff.Tests
{
    /// <summary>
    /// The SwfSharp.XNA renderer (001): geometry, fills, masks and drawing a movie (GPU tests run under Xvfb).
    /// </summary>
    public class SwfXnaTests
    {
        /// <summary>
        /// The first pair is the start point. Each later pair becomes a curve whose control and
        /// anchor are the same point, which is a straight segment. Polygon(0, 0, 10, 0) gives a
        /// start of (0, 0) and one segment to (10, 0). An odd-length list indexes past its end.
        /// </summary>
        static PathData Polygon(params int[] xy)
        {
            var curves = new List<PathData.BezierCurve>();
            for (int i = 2; i < xy.Length; i += 2)
            {
                var p = new PathData.Point(xy[i], xy[i + 1]);
                curves.Add(new PathData.BezierCurve(p, p));
            }

            return new PathData(new PathData.Point(xy[0], xy[1]), curves.ToArray());
        }

        static PathData Square(int left, int top, int size)
        {
            // Visits the four corners in order and repeats the first one to close the outline.
            return Polygon(left, top, left + size, top, left + size, top + size, left, top + size, left, top);
        }

        /// <summary>
        /// A vertex is drawn at Position plus Offset. Half the absolute z of the edge cross product
        /// gives the area for either winding: (0, 0), (10, 0), (0, 10) gives a z of 100 and an area
        /// of 50.
        /// </summary>
        static float Area(SwfGeometryHelper.TriangleInfo t)
        {
            var a = t.v1.Position.ToVec3() + t.v1.Offset.ToVec3();
            var b = t.v2.Position.ToVec3() + t.v2.Offset.ToVec3();
            var c = t.v3.Position.ToVec3() + t.v3.Offset.ToVec3();
            return Math.Abs(Vector3.Cross(b - a, c - a).Z) / 2;
        }

        static List<SwfGeometryHelper.TriangleInfo> Shape(params PathData[] paths)
        {
            var tris = new List<SwfGeometryHelper.TriangleInfo>();
            // The helper passes each triangle to the callback, and this list collects them in
            // order.
            SwfGeometryHelper.GenerateShapeMesh(paths, 40, tris.Add);
            return tris;
        }

        [Fact]
        public void ShapeMesh_SquareWithSquareHole_CoversExactlyTheRing()
        {
            // A 1000 twip square minus a 500 twip hole should cover 1,000,000 - 250,000 = 750,000.
            // The last argument to Assert.Equal is decimal precision, not a tolerance in twips.
            var tris = Shape(Square(0, 0, 1000), Square(250, 250, 500));
            Assert.Equal(1000f * 1000 - 500 * 500, tris.Sum(Area), 1);
            foreach (var t in tris)
            {
                // A triangle whose centroid is strictly inside the hole's bounds counts as lying
                // in the hole.
                var centre = (t.v1.Position.ToVec3() + t.v2.Position.ToVec3() + t.v3.Position.ToVec3()) / 3;
                Assert.False(centre.X > 250 && centre.X < 750 && centre.Y > 250 && centre.Y < 750, "a triangle lies in the hole");
            }

            // The hole's winding does not matter, and an island inside the hole is filled again (even-odd).
            var reversedHole = Polygon(250, 250, 250, 750, 750, 750, 750, 250, 250, 250);
            Assert.Equal(1000f * 1000 - 500 * 500, Shape(Square(0, 0, 1000), reversedHole).Sum(Area), 1);
            // The island adds 200 * 200 = 40,000 back, for 790,000.
            Assert.Equal(1000f * 1000 - 500 * 500 + 200 * 200, Shape(Square(0, 0, 1000), Square(250, 250, 500), Square(400, 400, 200)).Sum(Area), 1);
        }

        [Fact]
        public void LineMesh_Polyline_IsQuadsOfTheGivenWidth()
        {
            var tris = new List<SwfGeometryHelper.TriangleInfo>();
            // A two-segment polyline from (0, 0) to (1000, 0) to (1000, 1000), with width 100.
            SwfGeometryHelper.GenerateLineMesh(new[] { Polygon(0, 0, 1000, 0, 1000, 1000) }, 40, 100, JoinStyle.Round, CapStyle.Round, CapStyle.Round, false, 3, tris.Add);

            // Four triangles are two quads, one per segment, so the given joins and caps add no
            // triangles here. The area is 2 * 1000 * 100 = 200,000.
            Assert.Equal(4, tris.Count);
            Assert.Equal(2 * 1000f * 100, tris.Sum(Area), 1);
            foreach (var v in tris.SelectMany(t => new[] { t.v1, t.v2, t.v3 }))
            {
                // Each vertex is pushed out by half the width, 50, which puts vertex positions on
                // the path itself.
                Assert.Equal(50f, v.Offset.ToVec3().Length(), 1);
            }
        }

        /// <summary>
        /// Creates the device directly through IGraphicsDeviceManager.CreateDevice, without running
        /// the game loop.
        /// </summary>
        static Game CreateGame()
        {
            var game = new Game();
            var manager = new GraphicsDeviceManager(game) { PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8 };
            ((IGraphicsDeviceManager)manager).CreateDevice();
            return game;
        }

        /// <summary>
        /// Draws into a 64x64 target (stage 0-6400 twips square, blue) and returns its pixels.
        /// </summary>
        static Color[] Render(Game game, Action<Renderer> draw)
        {
            using (var target = new RenderTarget2D(game.GraphicsDevice, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8))
            {
                game.GraphicsDevice.SetRenderTarget(target);
                game.GraphicsDevice.Clear(Color.Black);
                var renderer = new Renderer(game);
                // A 6400 twip stage on 64 pixels gives 100 twips per pixel, so pixel 16 sits at
                // 1600 twips.
                renderer.BeginDraw(new Rect(0, 6400, 0, 6400), Color.Blue.ToSwf());
                renderer.Set(SwfSharp.Matrix.Identity);
                draw(renderer);
                renderer.EndDraw();
                // The target is unbound before GetData reads its pixels.
                game.GraphicsDevice.SetRenderTarget(null);
                var pixels = new Color[64 * 64];
                target.GetData(pixels);
                return pixels;
            }
        }

        [Fact]
        public void Renderer_FilledShape_HoldsFillColourInsideAndStageColourOutside()
        {
            using (var game = CreateGame())
            {
                var pixels = Render(game, r =>
                    {
                        r.SetFill(Color.Red.ToSwf());
                        // 3200 twips is 32 pixels, so only rows and columns 0-31 turn red.
                        r.CreateShape(new[] { Square(0, 0, 3200) }).Draw();
                    });

                // SWF y runs down: the shape at the stage's top left fills the target's top-left quarter.
                Assert.Equal(Color.Red, pixels[(16 * 64) + 16]);
                Assert.Equal(Color.Blue, pixels[(16 * 64) + 48]);
                Assert.Equal(Color.Blue, pixels[(48 * 64) + 16]);
                Assert.Equal(Color.Blue, pixels[(48 * 64) + 48]);
            }
        }

        [Fact]
        public void Renderer_GradientFills_MapTheGradientSquareOntoTheShape()
        {
            // The fill matrix maps the gradient square (-16384..16384 twips) onto the whole stage.
            var square = new SwfSharp.Matrix { ScaleX = 6400 / 32768f, ScaleY = 6400 / 32768f, TranslateX = 3200, TranslateY = 3200 };
            // Ratio 0 is red and ratio 255 is lime.
            var records = new[] { new GradientRecord(0, Color.Red.ToSwf()), new GradientRecord(255, Color.Lime.ToSwf()) };
            using (var game = CreateGame())
            {
                var linear = Render(game, r =>
                    {
                        r.SetFill(GradientMode.Linear, square, records, 0);
                        r.CreateShape(new[] { Square(0, 0, 6400) }).Draw();
                    });
                // Radial uses the same matrix, so the gradient radius of 16384 * 6400 / 32768 =
                // 3200 twips reaches each edge's midpoint from the stage centre.
                var radial = Render(game, r =>
                    {
                        r.SetFill(GradientMode.Radial, square, records, 0);
                        r.CreateShape(new[] { Square(0, 0, 6400) }).Draw();
                    });

                // Linear runs along x: red at the left, lime at the right, half-way in the middle.
                Assert.True(linear[(32 * 64) + 1].R > 240 && linear[(32 * 64) + 1].G < 15, linear[(32 * 64) + 1].ToString());
                Assert.True(linear[(32 * 64) + 62].G > 240 && linear[(32 * 64) + 62].R < 15, linear[(32 * 64) + 62].ToString());
                // Half-way between 0 and 255 is about 128, and the range 118-138 leaves room for
                // sampling.
                Assert.InRange(linear[(32 * 64) + 32].G, 118, 138);

                // Radial runs by distance from the centre: red there, lime at an edge's midpoint, same along y.
                Assert.True(radial[(32 * 64) + 32].R > 240 && radial[(32 * 64) + 32].G < 15, radial[(32 * 64) + 32].ToString());
                Assert.True(radial[(32 * 64) + 0].G > 240, radial[(32 * 64) + 0].ToString());
                Assert.True(radial[(0 * 64) + 32].G > 240, radial[(0 * 64) + 32].ToString());
            }
        }

        /// <summary>
        /// Draws a shape as a movie does: its transform set first (the mask steps leave a full-stage transform set).
        /// </summary>
        static void Draw(Renderer renderer, PathData path)
        {
            // Resetting the transform to identity means each shape is drawn in stage twips.
            renderer.Set(SwfSharp.Matrix.Identity);
            renderer.CreateShape(new[] { path }).Draw();
        }

        [Fact]
        public void Renderer_MaskedDraw_KeepsToTheMask()
        {
            using (var game = CreateGame())
            {
                var pixels = Render(game, r =>
                    {
                        // The first mask is the left half, x 0-3200, so the red square fills only
                        // columns 0-31.
                        r.MaskPushBegin();
                        Draw(r, Polygon(0, 0, 3200, 0, 3200, 6400, 0, 6400, 0, 0));
                        r.MaskPushEnd();
                        r.SetFill(Color.Red.ToSwf());
                        Draw(r, Square(0, 0, 6400));

                        // A mask inside a mask keeps to both.
                        r.MaskPushBegin();
                        // The nested mask is the top half. Inside both masks only the top-left
                        // quarter turns lime.
                        Draw(r, Polygon(0, 0, 6400, 0, 6400, 3200, 0, 3200, 0, 0));
                        r.MaskPushEnd();
                        r.SetFill(Color.Lime.ToSwf());
                        Draw(r, Square(0, 0, 6400));
                        // Two pops undo the two pushes.
                        r.MaskPop();
                        r.MaskPop();

                        // After the last pop drawing is unmasked again.
                        r.SetFill(Color.Yellow.ToSwf());
                        Draw(r, Square(4800, 4800, 1600));
                    });

                // Row 16 column 16 is inside both masks (lime), and row 48 column 16 is inside the
                // first only (red). Row 16 column 48 and row 40 column 40 are outside the
                // left-half mask, so they stay blue.
                Assert.Equal(Color.Lime, pixels[(16 * 64) + 16]);
                Assert.Equal(Color.Red, pixels[(48 * 64) + 16]);
                Assert.Equal(Color.Blue, pixels[(16 * 64) + 48]);
                Assert.Equal(Color.Blue, pixels[(40 * 64) + 40]);
                // The square at 4800-6400 twips covers pixels 48-63, and pixel (56, 56) lies
                // there.
                Assert.Equal(Color.Yellow, pixels[(56 * 64) + 56]);
            }
        }

        [Fact]
        public void Movie_CompressedSwf_DrawsItsBackgroundFittedToTheViewport()
        {
            // A 2:1 stage (0-12800 x 0-6400 twips), 2 frames, background teal, zlib compressed (CWS).
            var body = new MemoryStream();
            body.Write(new byte[] { 0x78, 0x00, 0x06, 0x40, 0x00, 0x00, 0x0C, 0x80, 0x00 }); // RECT: 15-bit fields 0, 12800, 0, 6400
            body.Write(new byte[] { 0, 12, 2, 0 }); // 12 fps, 2 frames
            body.Write(new byte[] { 0x43, 0x02, 0, 128, 128 }); // SetBackgroundColor
            body.Write(new byte[] { 0x40, 0x00, 0x40, 0x00, 0x00, 0x00 }); // ShowFrame, ShowFrame, End
            var file = new MemoryStream();
            file.Write(new byte[] { (byte)'C', (byte)'W', (byte)'S', 10 });
            // The length field counts the body plus the 8 header bytes written before it.
            file.Write(BitConverter.GetBytes((int)body.Length + 8));
            // Disposing the zlib stream flushes the compressed data into file. leaveOpen keeps
            // file open for ToArray.
            using (var zlib = new ZLibStream(file, CompressionLevel.Optimal, true))
            {
                zlib.Write(body.ToArray());
            }

            // LoadSwf takes a path, so the bytes go through a temporary file that is deleted at
            // the end.
            var path = Path.Combine(Path.GetTempPath(), "swfxna_test.swf");
            File.WriteAllBytes(path, file.ToArray());

            using (var game = CreateGame())
            using (var target = new RenderTarget2D(game.GraphicsDevice, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8))
            {
                var movie = SwfTemplate.LoadSwf(path).Create(new Renderer(game));
                // 1/12 s is one frame's time at the 12 fps in the header.
                movie.Update(1 / 12f);

                game.GraphicsDevice.SetRenderTarget(target);
                game.GraphicsDevice.Clear(Color.Black);
                movie.Draw();
                game.GraphicsDevice.SetRenderTarget(null);
                var pixels = new Color[64 * 64];
                target.GetData(pixels);

                // The stage keeps its shape: a 64x32 band across the middle, black bars above and below.
                Assert.Equal(new Color(0, 128, 128), pixels[(32 * 64) + 32]);
                Assert.Equal(Color.Black, pixels[(4 * 64) + 32]);
                Assert.Equal(Color.Black, pixels[(60 * 64) + 32]);

                // Drawing it again leaves the device holding no more graphics resources than before.
                var resources = (List<WeakReference>)typeof(GraphicsDevice).GetField("_resources", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.GraphicsDevice);
                int count = resources.Count;
                for (int i = 0; i < 10; i++)
                {
                    movie.Draw();
                }
                // Ten extra draws must leave the count unchanged.
                Assert.Equal(count, resources.Count);
            }

            File.Delete(path);
        }
    }
}
