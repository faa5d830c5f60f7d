namespace SwfSharp.XNA
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The renderer.
    /// </summary>
    public class Renderer : IRenderer
    {
        /// <summary>
        /// The image dict.
        /// </summary>
        private static Dictionary<IImageDef, IImage> imageDict = new Dictionary<IImageDef, IImage>();

        /// <summary>
        /// The owner.
        /// </summary>
        private readonly Game owner;

        /// <summary>
        /// The m effect.
        /// </summary>
        private SwfRendererEffect m_effect;

        /// <summary>
        /// The m old viewport.
        /// </summary>
        private Viewport m_oldViewport;

        /// <summary>
        /// The m screen quad_ world mat.
        /// </summary>
        private Matrix m_screenQuad_WorldMat;

        /// <summary>
        /// The m screen quad_vbuff.
        /// </summary>
        private VertexBuffer m_screenQuad_vbuff;

        /// <summary>
        /// The m screen quad_vdecl.
        /// </summary>
        private VertexDeclaration m_screenQuad_vdecl;

        /// <summary>
        /// The vertex declaration of BeginDraw's full screen rect (positions only).
        /// </summary>
        private VertexDeclaration m_fullScreenRect_vdecl;

        /// <summary>
        /// The masking depth.
        /// </summary>
        private int maskingDepth;

        /// <summary>
        /// The tolerance.
        /// </summary>
        private float tolerance = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="Renderer"/> class.
        /// </summary>
        /// <param name="game">
        /// The owner.
        /// </param>
        public Renderer(Game game)
        {
            this.owner = game;

            // The owner must be set first, since Device reads the owner's GraphicsDevice.
            this.m_effect = new SwfRendererEffect(this.Device);

            // This is a unit quad in clip space (-1 to 1), drawn as a two-triangle strip.
            // DrawFullScreenQuad sets World to the inverse of ViewProj so the corners land back on
            // the viewport corners.
            this.m_screenQuad_vbuff = new VertexBuffer(this.Device, typeof(DefaultVertex), 4, BufferUsage.WriteOnly);
            this.m_screenQuad_vdecl = new VertexDeclaration(DefaultVertex.elements);
            // The layout is position-only, matching the bare Vector3 array that BeginDraw draws.
            this.m_fullScreenRect_vdecl = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0));

            this.m_screenQuad_vbuff.SetData(
                new[]
                    {
                        // Position, Offset
                        new DefaultVertex(new Vector3(-1.0f, -1.0f, 0.0f), Vector3.Zero),
                        new DefaultVertex(new Vector3(1.0f, -1.0f, 0.0f), Vector3.Zero),
                        new DefaultVertex(new Vector3(-1.0f, 1.0f, 0.0f), Vector3.Zero),
                        new DefaultVertex(new Vector3(1.0f, 1.0f, 0.0f), Vector3.Zero)
                    });
        }

        /// <summary>
        /// Gets or sets the tolerance.
        /// </summary>
        public float Tolerance
        {
            get
            {
                return this.tolerance;
            }

            set
            {
                // Cached renderables were meshed with the old tolerance, so every one is disposed
                // and the cache is emptied.
                this.tolerance = value;
                foreach (var entry in this.cache)
                {
                    entry.Value.Dispose();
                }

                this.cache.Clear();
            }
        }

        /// <summary>
        /// Gets the renderable cache.
        /// </summary>
        public Dictionary<PathData[], IRenderable> RenderableCache
        {
            get
            {
                return this.cache;
            }
        }

        /// <summary>
        /// The cache.
        /// </summary>
        private readonly Dictionary<PathData[], IRenderable> cache = new Dictionary<PathData[], IRenderable>();

        #region IRenderer Members

        /// <summary>
        /// Gets the device.
        /// </summary>
        public GraphicsDevice Device
        {
            get
            {
                return this.owner.GraphicsDevice;
            }
        }

        /// <summary>
        /// Gets or sets the effect.
        /// </summary>
        public SwfRendererEffect Effect
        {
            get
            {
                return this.m_effect;
            }

            set
            {
                this.m_effect = value;
            }
        }

        /// <summary>
        /// The begin draw.
        /// </summary>
        /// <param name="StageArea">
        /// The stage area.
        /// </param>
        /// <param name="StageColour">
        /// The stage colour.
        /// </param>
        public void BeginDraw(Rect StageArea, RGBA StageColour)
        {
            this.m_effect.ViewProj = Matrix.CreateOrthographicOffCenter(StageArea.Left, StageArea.Right, StageArea.Bottom, StageArea.Top, -1.0f, 1.0f);
            // The old viewport is saved so EndDraw can restore the caller's viewport.
            this.m_oldViewport = this.Device.Viewport;
            var scaleX = this.m_oldViewport.Width / (float)StageArea.Width;
            var scaleY = this.m_oldViewport.Height / (float)StageArea.Height;
            var newVP = this.m_oldViewport;

            // This letterboxes the stage: the viewport shrinks on the axis that would scale more,
            // which keeps the stage aspect ratio. For example, an 800x600 viewport with a 400x200
            // stage gives scaleX 2 and scaleY 3, so the height becomes 600 * 2/3 = 400 and Y moves
            // by 100 to centre the band.
            if (scaleX > scaleY)
            {
                var widthFraction = scaleY / scaleX;
                var widthDiff = this.m_oldViewport.Width * (1f - widthFraction);
                newVP.X = (int)(this.m_oldViewport.X + (widthDiff * 0.5f));
                newVP.Width = (int)(this.m_oldViewport.Width - widthDiff);
            }
            else
            {
                var heightFraction = scaleX / scaleY;
                var heightDiff = this.m_oldViewport.Height * (1f - heightFraction);
                newVP.Y = (int)(this.m_oldViewport.Y + (heightDiff * 0.5f));
                newVP.Height = (int)(this.m_oldViewport.Height - heightDiff);
            }

            this.Device.Viewport = newVP;

            // This depends on the ViewProj set above and is recomputed every frame for the current
            // stage area.
            this.m_screenQuad_WorldMat = Matrix.Invert(this.m_effect.ViewProj);

            var fullScreenRect = new[]
                {
                    new Vector3((float)StageArea.Left, (float)StageArea.Bottom, 0),
                    new Vector3((float)StageArea.Left, (float)StageArea.Top, 0),
                    new Vector3((float)StageArea.Right, (float)StageArea.Bottom, 0),
                    new Vector3((float)StageArea.Right, (float)StageArea.Top, 0)
                };

            // Mesh and texture transforms left over from earlier draws would otherwise move or
            // texture the background.
            this.m_effect.World = Matrix.Identity;
            this.m_effect.TextureTransform = Matrix.Identity;
            this.m_effect.FillColour = StageColour.ToXna();

            // Standard alpha blending applies to everything drawn this frame.
            this.Device.RenderState.AlphaBlendEnable = true;
            this.Device.RenderState.SourceBlend = Blend.SourceAlpha;
            this.Device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            // This is paired with End in EndDraw; all shape draws happen between the two.
            this.m_effect.Begin();

            // Each frame starts with no masks. The stencil is cleared by the first MaskPushBegin,
            // not here.
            this.maskingDepth = 0;

            this.m_effect.CurrentTechnique.Passes[0].Begin();

            this.Device.VertexDeclaration = this.m_fullScreenRect_vdecl;

            // The background is drawn in stage coordinates with World at identity. The same colour
            // is then drawn over the whole viewport below.
            this.Device.DrawUserPrimitives(PrimitiveType.TriangleStrip, fullScreenRect, 0, 2);

            this.m_effect.CurrentTechnique.Passes[0].End();

            // This leaves World at the screen-quad matrix until Set(Matrix) replaces it.
            this.DrawFullScreenQuad();
        }

        /// <summary>
        /// The end draw.
        /// </summary>
        public void EndDraw()
        {
            this.m_effect.End();

            this.Device.Viewport = this.m_oldViewport;
        }

        /// <summary>
        /// The draw full screen quad.
        /// </summary>
        public void DrawFullScreenQuad()
        {
            // This overwrites World and does not restore it.
            this.m_effect.World = this.m_screenQuad_WorldMat;
            this.m_effect.CurrentTechnique.Passes[0].Begin();

            this.Device.VertexDeclaration = this.m_screenQuad_vdecl;
            this.Device.Vertices[0].SetSource(this.m_screenQuad_vbuff, 0, DefaultVertex.Size);
            this.Device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

            this.m_effect.CurrentTechnique.Passes[0].End();
        }

        /// <summary>
        /// The create image.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The <see cref="IImage"/>.
        /// </returns>
        public IImage CreateImage(IImageDef data)
        {
            IImage image;

            // The dictionary is static, so images are shared by every Renderer and keyed by
            // definition. Nothing in this class removes an entry.
            if (!imageDict.TryGetValue(data, out image))
            {
                image = new SwfImage(this, data);
                imageDict[data] = image;
            }
            return image;
        }

        /// <summary>
        /// The create shape.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The <see cref="IRenderable"/>.
        /// </returns>
        public IRenderable CreateShape(PathData[] data)
        {
            // This builds a new mesh on each call and does not use RenderableCache.
            return new ShapeRenderable(this, data);
        }

        /// <summary>
        /// The create MorphShape.
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        /// <param name="end">
        /// The end.
        /// </param>
        /// <returns>
        /// The <see cref="IMorphRenderable"/>.
        /// </returns>
        public IMorphRenderable CreateMorphShape(PathData[] start, PathData[] end)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The create line.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The <see cref="IRenderable"/>.
        /// </returns>
        public IRenderable CreateLine(PathData[] data, uint Width, JoinStyle joins, CapStyle startCap, CapStyle endCap, bool IgnoreClose, float miterLimit)
        {
            return new LineRenderable(this, data, Width, joins, startCap, endCap, IgnoreClose, miterLimit);
        }

        /// <summary>
        /// The set.
        /// </summary>
        /// <param name="BlendMode">
        /// The blend mode.
        /// </param>
        public void Set(BlendModes BlendMode)
        {
            return;
        }

        /// <summary>
        /// The set.
        /// </summary>
        /// <param name="MeshTransform">
        /// The mesh transform.
        /// </param>
        public void Set(SwfSharp.Matrix MeshTransform)
        {
            this.m_effect.World = MeshTransform.ToXna();
        }

        /// <summary>
        /// The set.
        /// </summary>
        /// <param name="ColourTransform">
        /// The colour transform.
        /// </param>
        public void Set(ColorTransform ColourTransform)
        {
            this.m_effect.ColourXForm = ColourTransform;
        }

        public void Set(IEnumerable<IFilter> SurfaceFilters)
        {
            return;
        }

        /// <summary>
        /// The set.
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>
        /// <param name="transform">
        /// The transform.
        /// </param>
        /// <param name="IsClamped">
        /// The is clamped.
        /// </param>
        /// <param name="PointSampled">
        /// The point sampled.
        /// </param>
        public void SetFill(IImage image, SwfSharp.Matrix transform, bool IsClamped, bool PointSampled)
        {
            if (image != null)
            {
                image.Apply();
                // The inverse fill matrix takes a position into image pixels, and the scale then
                // turns pixels into 0..1 texture coordinates. For example, x = 128 in a 256-wide
                // image gives 0.5.
                this.m_effect.TextureTransform = transform.Inverse().ToXna() * Matrix.CreateScale(new Vector3(1f / image.Width, 1f / image.Height, 1));
                this.Effect.FillAddressMode = IsClamped ? TextureAddressMode.Clamp : TextureAddressMode.Wrap;
                this.Effect.FillFilter = PointSampled ? TextureFilter.Point : TextureFilter.Linear;
                return;
            }

            // A null image falls back to solid magenta.
            this.SetFill(Color.Magenta.ToSwf());
        }

        /// <summary>
        /// The set fill.
        /// </summary>
        /// <param name="solidColour">
        /// The solid colour.
        /// </param>
        public void SetFill(RGBA solidColour)
        {
            this.m_effect.FillColour = solidColour.ToXna();
        }

        /// <summary>
        /// The set fill.
        /// </summary>
        /// <param name="mode">
        /// The mode.
        /// </param>
        /// <param name="transform">
        /// The transform.
        /// </param>
        /// <param name="records">
        /// The records.
        /// </param>
        /// <param name="focalPoint">
        /// The focal point.
        /// </param>
        public void SetFill(GradientMode mode, SwfSharp.Matrix transform, GradientRecord[] records, float focalPoint)
        {
            // Ratios of 0..255 become 0..1 stops; for example, 128 gives about 0.502. The flag is
            // true for every mode other than Linear.
            this.m_effect.SetFillGradient(records.Select(record => record.Colour), records.Select(record => record.Ratio / 255f), mode != GradientMode.Linear);
            // The gradient square spans -16384..16384 in gradient space. Scaling by 1/32768 and
            // shifting by 0.5 maps it to 0..1, so -16384 gives 0 and 16384 gives 1.
            this.m_effect.TextureTransform = transform.Inverse().ToXna() * Matrix.CreateScale(1f / 32768) * Matrix.CreateTranslation(0.5f, 0.5f, 0);
            if (mode == GradientMode.FocalRadial)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The mask push begin.
        /// </summary>
        public void MaskPushBegin()
        {
            // Mask shapes write only to the stencil, never to colour.
            this.Device.RenderState.ColorWriteChannels = ColorWriteChannels.None;
            if (this.maskingDepth == 0)
            {
                // For the first mask of the frame, the stencil is cleared to 0 over the whole
                // viewport by drawing a full-screen quad that always passes with a Zero operation.
                this.Device.RenderState.StencilEnable = true;
                this.Device.RenderState.StencilMask = int.MaxValue;
                this.Device.RenderState.StencilWriteMask = int.MaxValue;

                this.Device.RenderState.StencilPass = StencilOperation.Zero;
                this.Device.RenderState.StencilFail = StencilOperation.Keep;
                this.Device.RenderState.StencilFunction = CompareFunction.Always;

                this.DrawFullScreenQuad();

                this.Device.RenderState.ReferenceStencil = 0;
                // From here on, a pixel counts only where the stencil equals the current depth.
                this.Device.RenderState.StencilFunction = CompareFunction.Equal;
            }

            // Mask shapes raise the stencil by one where it already equals the current depth, so
            // nested masks intersect. Saturation stops the value wrapping at the top. For example,
            // a pixel inside two nested masks holds 2.
            this.Device.RenderState.StencilPass = StencilOperation.IncrementSaturation;
        }

        /// <summary>
        /// The mask push end.
        /// </summary>
        public void MaskPushEnd()
        {
            this.maskingDepth++;
            // Content now draws only where every open mask covered the pixel, that is, where the
            // stencil equals the new depth.
            this.Device.RenderState.ReferenceStencil = this.maskingDepth;
            this.Device.RenderState.StencilPass = StencilOperation.Keep;
            this.Device.RenderState.ColorWriteChannels = ColorWriteChannels.All;
        }

        /// <summary>
        /// The mask pop.
        /// </summary>
        public void MaskPop()
        {
            //only generate mask if ! whole screen
            this.maskingDepth--;
            // While still nested, a full-screen decrement is done with the reference still at the
            // old depth. This lowers only the popped mask's pixels back to the outer depth, and
            // then the reference follows.
            if (this.maskingDepth > 0)
            {
                this.Device.RenderState.StencilPass = StencilOperation.DecrementSaturation;
                this.Device.RenderState.ColorWriteChannels = ColorWriteChannels.None;

                this.DrawFullScreenQuad();

                this.Device.RenderState.ColorWriteChannels = ColorWriteChannels.All;
                this.Device.RenderState.StencilPass = StencilOperation.Keep;
                this.Device.RenderState.ReferenceStencil = this.maskingDepth;
            }
            else
            {
                // Once the last mask is popped, the stencil is no longer tested. Its values are
                // left for the next first push to clear.
                this.Device.RenderState.StencilEnable = false;
            }
        }
        #endregion
    }
}
