namespace SwfSharp.XNA
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The renderer's effect, built on MonoGame's BasicEffect (no shader compiler runs here): positions go through
    /// World and ViewProj, the fill colour or texture goes through the colour transform.
    /// </summary>
    public class SwfRendererEffect : BasicEffect
    {
        /// <summary>
        /// The samplers made for each address mode and filter.
        /// </summary>
        private readonly Dictionary<(TextureAddressMode, TextureFilter), SamplerState> m_samplers = new Dictionary<(TextureAddressMode, TextureFilter), SamplerState>();

        /// <summary>
        /// The fill colour.
        /// </summary>
        private Color m_fillColour = Color.White;

        /// <summary>
        /// The colour transform.
        /// </summary>
        private ColorTransform m_colourXForm = ColorTransform.Identity;

        /// <summary>
        /// The gradient ramp texture.
        /// </summary>
        private Texture2D m_gradient;

        /// <summary>
        /// The radial gradient texture: the ramp by distance from the centre (0) to the edge's midpoints (1).
        /// </summary>
        private Texture2D m_radialGradient;

        /// <summary>
        /// Initializes a new instance of the <see cref="SwfRendererEffect"/> class.
        /// </summary>
        public SwfRendererEffect(GraphicsDevice device)
            : base(device)
        {
            // Runs once so DiffuseColor and Alpha match the white fill and identity transform
            // before any property is set.
            this.UpdateColour();
        }

        /// <summary>
        /// Gets or sets the view-projection matrix.
        /// </summary>
        public Matrix ViewProj
        {
            get
            {
                // ViewProj is stored as BasicEffect's Projection. View is not set here, so this
                // holds the whole view-projection only while View stays identity.
                return this.Projection;
            }

            set
            {
                this.Projection = value;
            }
        }

        /// <summary>
        /// Gets or sets the transform from shape space to fill texture space.
        /// </summary>
        public Matrix TextureTransform { get; set; }

        /// <summary>
        /// Gets or sets the texture address mode of the fill.
        /// </summary>
        public TextureAddressMode FillAddressMode { get; set; }

        /// <summary>
        /// Gets or sets the texture filter of the fill.
        /// </summary>
        public TextureFilter FillFilter { get; set; }

        /// <summary>
        /// Gets or sets a solid fill colour.
        /// </summary>
        public Color FillColour
        {
            get
            {
                return this.m_fillColour;
            }

            set
            {
                this.m_fillColour = value;
                // Setting a colour drops any texture, so a fill is either solid or textured, never
                // both.
                this.Texture = null;
                this.TextureEnabled = false;
                this.UpdateColour();
            }
        }

        /// <summary>
        /// Gets or sets a texture fill.
        /// </summary>
        public Texture2D FillTexture
        {
            get
            {
                return this.Texture;
            }

            set
            {
                // BasicEffect tints the texture by DiffuseColor, so the fill colour goes back to
                // white and only the colour transform changes the texels.
                this.m_fillColour = Color.White;
                this.Texture = value;
                // Null switches texturing off and leaves a plain white fill.
                this.TextureEnabled = value != null;
                this.UpdateColour();
            }
        }

        /// <summary>
        /// Gets or sets the colour transform.
        /// </summary>
        public ColorTransform ColourXForm
        {
            get
            {
                return this.m_colourXForm;
            }

            set
            {
                this.m_colourXForm = value;
                this.UpdateColour();
            }
        }

        /// <summary>
        /// Fills with a gradient: a 256-texel ramp through the colours at their ratios (0-1), along x, or when
        /// radial a 128x128 square coloured by the ramp at the distance from its centre.
        /// </summary>
        public void SetFillGradient(IEnumerable<RGBA> colours, IEnumerable<float> ratios, bool radial)
        {
            // Zip stops at the shorter sequence. Ratios must rise with index, and at least one
            // stop is needed, because with none the lookup below indexes -1.
            var stops = colours.Zip(ratios, (c, r) => (Colour: c.ToXna(), Ratio: r)).ToArray();
            var ramp = new Color[256];
            for (var x = 0; x < ramp.Length; x++)
            {
                var t = x / 255f;
                var next = Array.FindIndex(stops, s => s.Ratio >= t);
                // Before the first stop the first colour holds, and past the last stop the last
                // colour holds. In between, next is the first stop at or above t, so the previous
                // stop lies below t and the divisor is never zero. For example, stops of red at
                // 0.25 and blue at 0.75 give an even mix at t = 0.5.
                ramp[x] = next < 0 ? stops[stops.Length - 1].Colour
                        : next == 0 ? stops[0].Colour
                        : Color.Lerp(stops[next - 1].Colour, stops[next].Colour, (t - stops[next - 1].Ratio) / (stops[next].Ratio - stops[next - 1].Ratio));
            }

            if (radial)
            {
                var texels = new Color[128 * 128];
                for (var i = 0; i < texels.Length; i++)
                {
                    // This is the distance from the texel centre to (64, 64), in units of 64.
                    // Texel (0, 64) gives about 0.992, which is ramp index 253. Corners reach
                    // about 1.41 and are clamped to the last entry.
                    var distance = Vector2.Distance(new Vector2((i % 128) + 0.5f, (i / 128) + 0.5f), new Vector2(64)) / 64;
                    texels[i] = ramp[(int)Math.Min(distance * 255, 255)];
                }

                // The texture is created once and then overwritten in place. Its size is fixed, so
                // SetData always fits.
                this.m_radialGradient = this.m_radialGradient ?? new Texture2D(this.GraphicsDevice, 128, 128);
                this.m_radialGradient.SetData(texels);
            }
            else
            {
                this.m_gradient = this.m_gradient ?? new Texture2D(this.GraphicsDevice, ramp.Length, 1);
                this.m_gradient.SetData(ramp);
            }

            // Clamp keeps coordinates outside 0-1 at the end colours instead of repeating the
            // ramp.
            this.FillAddressMode = TextureAddressMode.Clamp;
            this.FillFilter = TextureFilter.Linear;
            this.FillTexture = radial ? this.m_radialGradient : this.m_gradient;
        }

        /// <summary>
        /// Applies the effect with its pass states (flat 2-D: no culling, no depth test) and the fill's sampler.
        /// </summary>
        protected override void OnApply()
        {
            base.OnApply();
            // These states are set after base.OnApply on every apply, so shapes of either winding
            // are drawn and none is hidden by depth.
            this.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            this.GraphicsDevice.RenderState.DepthBufferEnable = false;
            if (this.TextureEnabled)
            {
                // One SamplerState is made per mode-and-filter pair on first use, then reused. The
                // address mode applies to U and V alike.
                var key = (this.FillAddressMode, this.FillFilter);
                if (!this.m_samplers.TryGetValue(key, out var sampler))
                {
                    sampler = new SamplerState { AddressU = key.Item1, AddressV = key.Item1, Filter = key.Item2 };
                    this.m_samplers[key] = sampler;
                }

                this.GraphicsDevice.SamplerStates[0] = sampler;
            }
        }

        /// <summary>
        /// Sets BasicEffect's colour to the fill through the colour transform (BasicEffect multiplies it by alpha,
        /// the renderer blends by source alpha, so the colour is given divided by alpha).
        /// </summary>
        private void UpdateColour()
        {
            var c = this.m_fillColour.ToVector4();
            var x = this.m_colourXForm;
            // Mult factors scale the 0-1 channel, while Add values are on a 0-255 scale, so an
            // AddR of 51 adds 0.2.
            var colour = new Vector3((c.X * x.MultR) + (x.AddR / 255f), (c.Y * x.MultG) + (x.AddG / 255f), (c.Z * x.MultB) + (x.AddB / 255f));
            var alpha = MathHelper.Clamp((c.W * x.MultA) + (x.AddA / 255f), 0, 1);
            // Alpha is clamped first, so the divisor lies in 0-1, and zero alpha gives black. A
            // colour of 0.4 at alpha 0.5 is set as 0.8 and comes back to 0.4 after BasicEffect
            // scales it. Results above 1 can occur: 0.8 at alpha 0.5 gives 1.6.
            this.DiffuseColor = alpha > 0 ? Vector3.Clamp(colour, Vector3.Zero, Vector3.One) / alpha : Vector3.Zero;
            this.Alpha = alpha;
        }
    }
}
