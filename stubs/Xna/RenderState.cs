// Stands in for XNA 3.1's RenderState class and GraphicsDevice.RenderState, which MonoGame 3.8 replaced by
// BlendState/DepthStencilState/RasterizerState objects. Getters read the device's live states, setters push a
// state object (cached by value, one per distinct setting) at once; properties with no MonoGame state are kept.
namespace Microsoft.Xna.Framework.Graphics
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// XNA 3.1 texture coordinate wrapping flags (kept by <see cref="RenderState"/>; MonoGame has no such state).
    /// </summary>
    [System.Flags]
    public enum TextureWrapCoordinates
    {
        None = 0, Zero = 1, One = 2, Two = 4, Three = 8
    }

    /// <summary>
    /// The XNA 3.1 render state of one graphics device, over MonoGame's state objects.
    /// </summary>
    public class RenderState
    {
        /// <summary>
        /// The render state of each device.
        /// </summary>
        private static readonly ConditionalWeakTable<GraphicsDevice, RenderState> s_states = new ConditionalWeakTable<GraphicsDevice, RenderState>();

        /// <summary>
        /// The device.
        /// </summary>
        private readonly GraphicsDevice m_device;

        /// <summary>
        /// The blend states pushed so far, by value, and the XNA setting each one was made from.
        /// </summary>
        private readonly Dictionary<BlendKey, BlendState> m_blends = new Dictionary<BlendKey, BlendState>();
        private readonly Dictionary<BlendState, BlendKey> m_blendKeys = new Dictionary<BlendState, BlendKey>();

        /// <summary>
        /// The depth-stencil and rasterizer states pushed so far, by value.
        /// </summary>
        private readonly Dictionary<DepthKey, DepthStencilState> m_depths = new Dictionary<DepthKey, DepthStencilState>();
        private readonly Dictionary<RasterKey, RasterizerState> m_rasters = new Dictionary<RasterKey, RasterizerState>();

        private RenderState(GraphicsDevice device)
        {
            this.m_device = device;
        }

        /// <summary>
        /// Gets the render state of a device.
        /// </summary>
        internal static RenderState For(GraphicsDevice device)
        {
            return s_states.GetValue(device, d => new RenderState(d));
        }

        private record struct BlendKey(bool AlphaBlendEnable, bool SeparateAlphaBlendEnabled, BlendFunction BlendFunction, Blend SourceBlend, Blend DestinationBlend, BlendFunction AlphaBlendOperation, Blend AlphaSourceBlend, Blend AlphaDestinationBlend, Color BlendFactor, ColorWriteChannels ColorWriteChannels, ColorWriteChannels ColorWriteChannels1, ColorWriteChannels ColorWriteChannels2, ColorWriteChannels ColorWriteChannels3, int MultiSampleMask);

        private record struct DepthKey(bool DepthBufferEnable, bool DepthBufferWriteEnable, CompareFunction DepthBufferFunction, bool StencilEnable, CompareFunction StencilFunction, StencilOperation StencilPass, StencilOperation StencilFail, StencilOperation StencilDepthBufferFail, int ReferenceStencil, int StencilMask, int StencilWriteMask, bool TwoSidedStencilMode, CompareFunction CounterClockwiseStencilFunction, StencilOperation CounterClockwiseStencilPass, StencilOperation CounterClockwiseStencilFail, StencilOperation CounterClockwiseStencilDepthBufferFail);

        private record struct RasterKey(CullMode CullMode, FillMode FillMode, float DepthBias, float SlopeScaleDepthBias, bool ScissorTestEnable, bool MultiSampleAntiAlias);

        /// <summary>
        /// Gets or sets the blending, read from and pushed to the device's BlendState.
        /// </summary>
        private BlendKey Blending
        {
            get
            {
                var s = this.m_device.BlendState;
                if (this.m_blendKeys.TryGetValue(s, out var key))
                {
                    return key;
                }

                // If the device's blend state was not pushed through this class, the flags are
                // inferred from the factors instead of being read back. AlphaBlendEnable comes
                // back false whenever both color and alpha use One and Zero.
                // SeparateAlphaBlendEnabled comes back true only when the alpha factors or
                // function differ from the color ones. XNA 3.1 keeps each flag as its own device
                // render state, so there it reads back as it was set, even when enabled with One
                // and Zero.
                var enable = !(s.ColorSourceBlend == Blend.One && s.ColorDestinationBlend == Blend.Zero && s.AlphaSourceBlend == Blend.One && s.AlphaDestinationBlend == Blend.Zero);
                var separate = s.AlphaSourceBlend != s.ColorSourceBlend || s.AlphaDestinationBlend != s.ColorDestinationBlend || s.AlphaBlendFunction != s.ColorBlendFunction;
                return new BlendKey(enable, separate, s.ColorBlendFunction, s.ColorSourceBlend, s.ColorDestinationBlend, s.AlphaBlendFunction, s.AlphaSourceBlend, s.AlphaDestinationBlend, s.BlendFactor, s.ColorWriteChannels, s.ColorWriteChannels1, s.ColorWriteChannels2, s.ColorWriteChannels3, s.MultiSampleMask);
            }

            set
            {
                if (!this.m_blends.TryGetValue(value, out var s))
                {
                    var on = value.AlphaBlendEnable;
                    var separate = on && value.SeparateAlphaBlendEnabled;
                    s = new BlendState
                        {
                            ColorBlendFunction = on ? value.BlendFunction : BlendFunction.Add,
                            ColorSourceBlend = on ? value.SourceBlend : Blend.One,
                            ColorDestinationBlend = on ? value.DestinationBlend : Blend.Zero,
                            AlphaBlendFunction = separate ? value.AlphaBlendOperation : on ? value.BlendFunction : BlendFunction.Add,
                            AlphaSourceBlend = separate ? value.AlphaSourceBlend : on ? value.SourceBlend : Blend.One,
                            AlphaDestinationBlend = separate ? value.AlphaDestinationBlend : on ? value.DestinationBlend : Blend.Zero,
                            BlendFactor = value.BlendFactor,
                            ColorWriteChannels = value.ColorWriteChannels,
                            ColorWriteChannels1 = value.ColorWriteChannels1,
                            ColorWriteChannels2 = value.ColorWriteChannels2,
                            ColorWriteChannels3 = value.ColorWriteChannels3,
                            MultiSampleMask = value.MultiSampleMask
                        };
                    this.m_blends[value] = s;
                    this.m_blendKeys[s] = value;
                }

                this.m_device.BlendState = s;
            }
        }

        /// <summary>
        /// Gets or sets the depth and stencil setting, read from and pushed to the device's DepthStencilState.
        /// </summary>
        private DepthKey Depth
        {
            get
            {
                var s = this.m_device.DepthStencilState;
                return new DepthKey(s.DepthBufferEnable, s.DepthBufferWriteEnable, s.DepthBufferFunction, s.StencilEnable, s.StencilFunction, s.StencilPass, s.StencilFail, s.StencilDepthBufferFail, s.ReferenceStencil, s.StencilMask, s.StencilWriteMask, s.TwoSidedStencilMode, s.CounterClockwiseStencilFunction, s.CounterClockwiseStencilPass, s.CounterClockwiseStencilFail, s.CounterClockwiseStencilDepthBufferFail);
            }

            set
            {
                if (!this.m_depths.TryGetValue(value, out var s))
                {
                    s = new DepthStencilState
                        {
                            DepthBufferEnable = value.DepthBufferEnable,
                            DepthBufferWriteEnable = value.DepthBufferWriteEnable,
                            DepthBufferFunction = value.DepthBufferFunction,
                            StencilEnable = value.StencilEnable,
                            StencilFunction = value.StencilFunction,
                            StencilPass = value.StencilPass,
                            StencilFail = value.StencilFail,
                            StencilDepthBufferFail = value.StencilDepthBufferFail,
                            ReferenceStencil = value.ReferenceStencil,
                            StencilMask = value.StencilMask,
                            StencilWriteMask = value.StencilWriteMask,
                            TwoSidedStencilMode = value.TwoSidedStencilMode,
                            CounterClockwiseStencilFunction = value.CounterClockwiseStencilFunction,
                            CounterClockwiseStencilPass = value.CounterClockwiseStencilPass,
                            CounterClockwiseStencilFail = value.CounterClockwiseStencilFail,
                            CounterClockwiseStencilDepthBufferFail = value.CounterClockwiseStencilDepthBufferFail
                        };
                    this.m_depths[value] = s;
                }

                this.m_device.DepthStencilState = s;
            }
        }

        /// <summary>
        /// Gets or sets the rasterizer setting, read from and pushed to the device's RasterizerState.
        /// </summary>
        private RasterKey Raster
        {
            get
            {
                var s = this.m_device.RasterizerState;
                return new RasterKey(s.CullMode, s.FillMode, s.DepthBias, s.SlopeScaleDepthBias, s.ScissorTestEnable, s.MultiSampleAntiAlias);
            }

            set
            {
                if (!this.m_rasters.TryGetValue(value, out var s))
                {
                    s = new RasterizerState
                        {
                            CullMode = value.CullMode,
                            FillMode = value.FillMode,
                            DepthBias = value.DepthBias,
                            SlopeScaleDepthBias = value.SlopeScaleDepthBias,
                            ScissorTestEnable = value.ScissorTestEnable,
                            MultiSampleAntiAlias = value.MultiSampleAntiAlias
                        };
                    this.m_rasters[value] = s;
                }

                this.m_device.RasterizerState = s;
            }
        }

        public bool AlphaBlendEnable { get => this.Blending.AlphaBlendEnable; set => this.Blending = this.Blending with { AlphaBlendEnable = value }; }
        public bool SeparateAlphaBlendEnabled { get => this.Blending.SeparateAlphaBlendEnabled; set => this.Blending = this.Blending with { SeparateAlphaBlendEnabled = value }; }
        public BlendFunction BlendFunction { get => this.Blending.BlendFunction; set => this.Blending = this.Blending with { BlendFunction = value }; }
        public Blend SourceBlend { get => this.Blending.SourceBlend; set => this.Blending = this.Blending with { SourceBlend = value }; }
        public Blend DestinationBlend { get => this.Blending.DestinationBlend; set => this.Blending = this.Blending with { DestinationBlend = value }; }
        public BlendFunction AlphaBlendOperation { get => this.Blending.AlphaBlendOperation; set => this.Blending = this.Blending with { AlphaBlendOperation = value }; }
        public Blend AlphaSourceBlend { get => this.Blending.AlphaSourceBlend; set => this.Blending = this.Blending with { AlphaSourceBlend = value }; }
        public Blend AlphaDestinationBlend { get => this.Blending.AlphaDestinationBlend; set => this.Blending = this.Blending with { AlphaDestinationBlend = value }; }
        public Color BlendFactor { get => this.Blending.BlendFactor; set => this.Blending = this.Blending with { BlendFactor = value }; }
        public ColorWriteChannels ColorWriteChannels { get => this.Blending.ColorWriteChannels; set => this.Blending = this.Blending with { ColorWriteChannels = value }; }
        public ColorWriteChannels ColorWriteChannels1 { get => this.Blending.ColorWriteChannels1; set => this.Blending = this.Blending with { ColorWriteChannels1 = value }; }
        public ColorWriteChannels ColorWriteChannels2 { get => this.Blending.ColorWriteChannels2; set => this.Blending = this.Blending with { ColorWriteChannels2 = value }; }
        public ColorWriteChannels ColorWriteChannels3 { get => this.Blending.ColorWriteChannels3; set => this.Blending = this.Blending with { ColorWriteChannels3 = value }; }
        public int MultiSampleMask { get => this.Blending.MultiSampleMask; set => this.Blending = this.Blending with { MultiSampleMask = value }; }

        public bool DepthBufferEnable { get => this.Depth.DepthBufferEnable; set => this.Depth = this.Depth with { DepthBufferEnable = value }; }
        public bool DepthBufferWriteEnable { get => this.Depth.DepthBufferWriteEnable; set => this.Depth = this.Depth with { DepthBufferWriteEnable = value }; }
        public CompareFunction DepthBufferFunction { get => this.Depth.DepthBufferFunction; set => this.Depth = this.Depth with { DepthBufferFunction = value }; }
        public bool StencilEnable { get => this.Depth.StencilEnable; set => this.Depth = this.Depth with { StencilEnable = value }; }
        public CompareFunction StencilFunction { get => this.Depth.StencilFunction; set => this.Depth = this.Depth with { StencilFunction = value }; }
        public StencilOperation StencilPass { get => this.Depth.StencilPass; set => this.Depth = this.Depth with { StencilPass = value }; }
        public StencilOperation StencilFail { get => this.Depth.StencilFail; set => this.Depth = this.Depth with { StencilFail = value }; }
        public StencilOperation StencilDepthBufferFail { get => this.Depth.StencilDepthBufferFail; set => this.Depth = this.Depth with { StencilDepthBufferFail = value }; }
        public int ReferenceStencil { get => this.Depth.ReferenceStencil; set => this.Depth = this.Depth with { ReferenceStencil = value }; }
        public int StencilMask { get => this.Depth.StencilMask; set => this.Depth = this.Depth with { StencilMask = value }; }
        public int StencilWriteMask { get => this.Depth.StencilWriteMask; set => this.Depth = this.Depth with { StencilWriteMask = value }; }
        public bool TwoSidedStencilMode { get => this.Depth.TwoSidedStencilMode; set => this.Depth = this.Depth with { TwoSidedStencilMode = value }; }
        public CompareFunction CounterClockwiseStencilFunction { get => this.Depth.CounterClockwiseStencilFunction; set => this.Depth = this.Depth with { CounterClockwiseStencilFunction = value }; }
        public StencilOperation CounterClockwiseStencilPass { get => this.Depth.CounterClockwiseStencilPass; set => this.Depth = this.Depth with { CounterClockwiseStencilPass = value }; }
        public StencilOperation CounterClockwiseStencilFail { get => this.Depth.CounterClockwiseStencilFail; set => this.Depth = this.Depth with { CounterClockwiseStencilFail = value }; }
        public StencilOperation CounterClockwiseStencilDepthBufferFail { get => this.Depth.CounterClockwiseStencilDepthBufferFail; set => this.Depth = this.Depth with { CounterClockwiseStencilDepthBufferFail = value }; }

        public CullMode CullMode { get => this.Raster.CullMode; set => this.Raster = this.Raster with { CullMode = value }; }
        public FillMode FillMode { get => this.Raster.FillMode; set => this.Raster = this.Raster with { FillMode = value }; }
        public float DepthBias { get => this.Raster.DepthBias; set => this.Raster = this.Raster with { DepthBias = value }; }
        public float SlopeScaleDepthBias { get => this.Raster.SlopeScaleDepthBias; set => this.Raster = this.Raster with { SlopeScaleDepthBias = value }; }
        public bool ScissorTestEnable { get => this.Raster.ScissorTestEnable; set => this.Raster = this.Raster with { ScissorTestEnable = value }; }
        public bool MultiSampleAntiAlias { get => this.Raster.MultiSampleAntiAlias; set => this.Raster = this.Raster with { MultiSampleAntiAlias = value }; }

        // Fixed-function states MonoGame has no state for: kept as set, with XNA 3.1's defaults.
        public bool AlphaTestEnable { get; set; }
        /// <summary>
        /// These values are only stored and never reach the device, so in this stub alpha testing,
        /// point sprites and texture wrapping leave drawing unchanged. In XNA 3.1, setting them
        /// changes how the device renders.
        /// </summary>
        public CompareFunction AlphaFunction { get; set; } = CompareFunction.Always;
        public int ReferenceAlpha { get; set; }
        public bool PointSpriteEnable { get; set; }
        public float PointSize { get; set; } = 1;
        public float PointSizeMin { get; set; } = 1;
        public float PointSizeMax { get; set; } = 64;
        public TextureWrapCoordinates Wrap0 { get; set; }
        public TextureWrapCoordinates Wrap1 { get; set; }
        public TextureWrapCoordinates Wrap2 { get; set; }
        public TextureWrapCoordinates Wrap3 { get; set; }
        public TextureWrapCoordinates Wrap4 { get; set; }
        public TextureWrapCoordinates Wrap5 { get; set; }
        public TextureWrapCoordinates Wrap6 { get; set; }
        public TextureWrapCoordinates Wrap7 { get; set; }
        public TextureWrapCoordinates Wrap8 { get; set; }
        public TextureWrapCoordinates Wrap9 { get; set; }
        public TextureWrapCoordinates Wrap10 { get; set; }
        public TextureWrapCoordinates Wrap11 { get; set; }
        public TextureWrapCoordinates Wrap12 { get; set; }
        public TextureWrapCoordinates Wrap13 { get; set; }
        public TextureWrapCoordinates Wrap14 { get; set; }
        public TextureWrapCoordinates Wrap15 { get; set; }
    }
}
