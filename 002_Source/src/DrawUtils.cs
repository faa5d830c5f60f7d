/*
 * Snapshots and restores the graphics device's render state, and sets up lighting on models.
 * SetupLights walks every mesh of a model and turns on the default lighting of each of its
 * effects, with a strong diffuse color. The nested class is a plain field-for-field mirror of
 * RenderState. The two CopyRenderState overloads move values between that mirror and a live
 * RenderState in opposite directions. A caller can capture the device state into the mirror,
 * change the device freely, then copy the mirror back to restore what it captured.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace GardaRix
{
    /// <summary>
    /// Stateless holder of static helpers; it keeps no fields of its own, so callers own the mirror
    /// instances they pass in.
    /// </summary>
    class DrawUtils
    {
        /// <summary>
        /// Changes every effect of the model in place, so it affects each later draw of that model
        /// and of any other model that shares those effect instances.
        /// </summary>
        public static void SetupLights(Model model)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                // The typed foreach casts each effect to BasicEffect, so a mesh carrying any other
                // effect type makes this loop throw InvalidCastException partway through, leaving
                // earlier meshes already changed.
                foreach (BasicEffect be in mesh.Effects)
                {
                    be.EnableDefaultLighting();
                    // Each channel is 2.0 rather than the usual 0 to 1, so the diffuse term is
                    // twice as bright as a white material; lit faces can saturate to full white.
                    // This also overwrites whatever diffuse color the model's content supplied.
                    be.DiffuseColor = new Vector3(2.0f, 2.0f, 2.0f);
                }
            }
        }


        /// <summary>
        /// Mutable reference type with one public field per RenderState setting, used as a detached
        /// copy that keeps its values after the device state changes. A fresh instance holds the
        /// default value of each type (false, zero, the first enum member), not the device's
        /// defaults, until CopyRenderState fills it.
        /// </summary>
        public class FuckingRenderState
        {
            public bool AlphaBlendEnable;
            public BlendFunction AlphaBlendOperation;
            public Blend AlphaDestinationBlend;
            public CompareFunction AlphaFunction;
            public Blend AlphaSourceBlend;
            public bool AlphaTestEnable;
            public Color BlendFactor;
            public BlendFunction BlendFunction;
            public ColorWriteChannels ColorWriteChannels;
            public ColorWriteChannels ColorWriteChannels1;
            public ColorWriteChannels ColorWriteChannels2;
            public ColorWriteChannels ColorWriteChannels3;
            public StencilOperation CounterClockwiseStencilDepthBufferFail;
            public StencilOperation CounterClockwiseStencilFail;
            public CompareFunction CounterClockwiseStencilFunction;
            public StencilOperation CounterClockwiseStencilPass;
            public CullMode CullMode;
            public float DepthBias;
            public bool DepthBufferEnable;
            public CompareFunction DepthBufferFunction;
            public bool DepthBufferWriteEnable;
            public Blend DestinationBlend;
            public FillMode FillMode;
            /// <summary>
            /// The fog fields here and RangeFogEnable below are assigned by neither CopyRenderState
            /// overload, so a capture and restore round trip leaves the device's fog settings as
            /// they were at restore time.
            /// </summary>
            public Color FogColor;
            public float FogDensity;
            public bool FogEnable;
            public float FogEnd;
            public float FogStart;
            public bool MultiSampleAntiAlias;
            public int MultiSampleMask;
            public float PointSize;
            public float PointSizeMax;
            public float PointSizeMin;
            public bool PointSpriteEnable;
            public bool RangeFogEnable;
            public int ReferenceAlpha;
            public int ReferenceStencil;
            public bool ScissorTestEnable;
            public bool SeparateAlphaBlendEnabled;
            public float SlopeScaleDepthBias;
            public Blend SourceBlend;
            public StencilOperation StencilDepthBufferFail;
            public bool StencilEnable;
            public StencilOperation StencilFail;
            public CompareFunction StencilFunction;
            public int StencilMask;
            public StencilOperation StencilPass;
            public int StencilWriteMask;
            public bool TwoSidedStencilMode;
            public TextureWrapCoordinates Wrap0;
            public TextureWrapCoordinates Wrap1;
            public TextureWrapCoordinates Wrap10;
            public TextureWrapCoordinates Wrap11;
            public TextureWrapCoordinates Wrap12;
            public TextureWrapCoordinates Wrap13;
            public TextureWrapCoordinates Wrap14;
            public TextureWrapCoordinates Wrap15;
            public TextureWrapCoordinates Wrap2;
            public TextureWrapCoordinates Wrap3;
            public TextureWrapCoordinates Wrap4;
            public TextureWrapCoordinates Wrap5;
            public TextureWrapCoordinates Wrap6;
            public TextureWrapCoordinates Wrap7;
            public TextureWrapCoordinates Wrap8;
            public TextureWrapCoordinates Wrap9;
        }
        /// <summary>
        /// Captures the device into the mirror; dest must already be allocated, since a null dest
        /// throws NullReferenceException on the first assignment. Calling it again on the same
        /// instance overwrites the earlier snapshot.
        /// </summary>
        public static void CopyRenderState(FuckingRenderState dest, RenderState src)
        {
            // The blend factors are read first, but each line is an independent property read, so
            // the order of these reads does not change the captured values.
            dest.AlphaDestinationBlend = src.AlphaDestinationBlend;
            dest.AlphaSourceBlend = src.AlphaSourceBlend;
            dest.DestinationBlend = src.DestinationBlend;
            dest.SourceBlend = src.SourceBlend;

            dest.AlphaBlendOperation = src.AlphaBlendOperation;
            dest.BlendFunction = src.BlendFunction;
            dest.AlphaBlendEnable = src.AlphaBlendEnable;
            dest.AlphaTestEnable = src.AlphaTestEnable;
            dest.DepthBufferEnable = src.DepthBufferEnable;
            dest.DepthBufferWriteEnable = src.DepthBufferWriteEnable;

            dest.MultiSampleAntiAlias = src.MultiSampleAntiAlias;
            dest.PointSpriteEnable = src.PointSpriteEnable;
            dest.ScissorTestEnable = src.ScissorTestEnable;
            dest.SeparateAlphaBlendEnabled = src.SeparateAlphaBlendEnabled;

            dest.StencilEnable = src.StencilEnable;
            dest.TwoSidedStencilMode = src.TwoSidedStencilMode;
            // Color is a value type, so the mirror gets its own copy of the blend factor; later
            // changes to the device do not reach it.
            dest.BlendFactor = src.BlendFactor;
            dest.ColorWriteChannels = src.ColorWriteChannels;
            dest.ColorWriteChannels1 = src.ColorWriteChannels1;
            dest.ColorWriteChannels2 = src.ColorWriteChannels2;
            dest.ColorWriteChannels3 = src.ColorWriteChannels3;
            dest.AlphaFunction = src.AlphaFunction;
            dest.CounterClockwiseStencilFunction = src.CounterClockwiseStencilFunction;
            dest.DepthBufferFunction = src.DepthBufferFunction;
            dest.StencilFunction = src.StencilFunction;
            dest.CullMode = src.CullMode;
            dest.FillMode = src.FillMode;
            dest.DepthBias = src.DepthBias;
            dest.PointSize = src.PointSize;
            dest.PointSizeMax = src.PointSizeMax;
            dest.PointSizeMin = src.PointSizeMin;
            dest.SlopeScaleDepthBias = src.SlopeScaleDepthBias;
            // The mask and reference values are plain ints copied unchanged, with no range check,
            // so whatever the device reports is what a restore writes back.
            dest.MultiSampleMask = src.MultiSampleMask;
            dest.ReferenceAlpha = src.ReferenceAlpha;
            dest.ReferenceStencil = src.ReferenceStencil;
            dest.StencilMask = src.StencilMask;
            dest.StencilWriteMask = src.StencilWriteMask;
            dest.CounterClockwiseStencilDepthBufferFail = src.CounterClockwiseStencilDepthBufferFail;
            dest.CounterClockwiseStencilFail = src.CounterClockwiseStencilFail;
            dest.CounterClockwiseStencilPass = src.CounterClockwiseStencilPass;
            dest.StencilDepthBufferFail = src.StencilDepthBufferFail;
            dest.StencilFail = src.StencilFail;
            dest.StencilPass = src.StencilPass;
            // Wrap0 to Wrap15 cover all sixteen texture-coordinate wrap slots. They are listed as
            // 0, 1, 10 to 15, then 2 to 9, but every slot is copied exactly once.
            dest.Wrap0 = src.Wrap0;
            dest.Wrap1 = src.Wrap1;
            dest.Wrap10 = src.Wrap10;
            dest.Wrap11 = src.Wrap11;
            dest.Wrap12 = src.Wrap12;
            dest.Wrap13 = src.Wrap13;
            dest.Wrap14 = src.Wrap14;
            dest.Wrap15 = src.Wrap15;
            dest.Wrap2 = src.Wrap2;
            dest.Wrap3 = src.Wrap3;
            dest.Wrap4 = src.Wrap4;
            dest.Wrap5 = src.Wrap5;
            dest.Wrap6 = src.Wrap6;
            dest.Wrap7 = src.Wrap7;
            dest.Wrap8 = src.Wrap8;
            dest.Wrap9 = src.Wrap9;
        }

        /// <summary>
        /// Restores a captured state by writing each mirrored value back to the live RenderState.
        /// Passing the instance the first overload filled returns every copied setting to its
        /// captured value. Passing a fresh, never-filled mirror instead pushes type defaults onto
        /// the device, for example false for DepthBufferEnable.
        /// </summary>
        public static void CopyRenderState(RenderState dest, FuckingRenderState src)
        {
            // Each assignment sets one device property, and the properties are written one at a
            // time in this order. The device state only matches the snapshot once the last line
            // has run.
            dest.AlphaDestinationBlend = src.AlphaDestinationBlend;
            dest.AlphaSourceBlend = src.AlphaSourceBlend;
            dest.DestinationBlend = src.DestinationBlend;
            dest.SourceBlend = src.SourceBlend;

            dest.AlphaBlendOperation = src.AlphaBlendOperation;
            dest.BlendFunction = src.BlendFunction;
            dest.AlphaBlendEnable = src.AlphaBlendEnable;
            dest.AlphaTestEnable = src.AlphaTestEnable;
            dest.DepthBufferEnable = src.DepthBufferEnable;
            dest.DepthBufferWriteEnable = src.DepthBufferWriteEnable;

            dest.MultiSampleAntiAlias = src.MultiSampleAntiAlias;
            dest.PointSpriteEnable = src.PointSpriteEnable;
            dest.ScissorTestEnable = src.ScissorTestEnable;
            dest.SeparateAlphaBlendEnabled = src.SeparateAlphaBlendEnabled;

            dest.StencilEnable = src.StencilEnable;
            dest.TwoSidedStencilMode = src.TwoSidedStencilMode;
            // BlendFactor is written back as a copied Color value, so the mirror keeps its
            // snapshot and can be restored again later.
            dest.BlendFactor = src.BlendFactor;
            dest.ColorWriteChannels = src.ColorWriteChannels;
            dest.ColorWriteChannels1 = src.ColorWriteChannels1;
            dest.ColorWriteChannels2 = src.ColorWriteChannels2;
            dest.ColorWriteChannels3 = src.ColorWriteChannels3;
            dest.AlphaFunction = src.AlphaFunction;
            dest.CounterClockwiseStencilFunction = src.CounterClockwiseStencilFunction;
            dest.DepthBufferFunction = src.DepthBufferFunction;
            dest.StencilFunction = src.StencilFunction;
            dest.CullMode = src.CullMode;
            dest.FillMode = src.FillMode;
            dest.DepthBias = src.DepthBias;
            dest.PointSize = src.PointSize;
            dest.PointSizeMax = src.PointSizeMax;
            dest.PointSizeMin = src.PointSizeMin;
            dest.SlopeScaleDepthBias = src.SlopeScaleDepthBias;
            dest.MultiSampleMask = src.MultiSampleMask;
            dest.ReferenceAlpha = src.ReferenceAlpha;
            dest.ReferenceStencil = src.ReferenceStencil;
            dest.StencilMask = src.StencilMask;
            dest.StencilWriteMask = src.StencilWriteMask;
            dest.CounterClockwiseStencilDepthBufferFail = src.CounterClockwiseStencilDepthBufferFail;
            dest.CounterClockwiseStencilFail = src.CounterClockwiseStencilFail;
            dest.CounterClockwiseStencilPass = src.CounterClockwiseStencilPass;
            dest.StencilDepthBufferFail = src.StencilDepthBufferFail;
            dest.StencilFail = src.StencilFail;
            dest.StencilPass = src.StencilPass;
            // The wrap slots are written in the same unusual order as in the capture overload;
            // each of the sixteen is set once.
            dest.Wrap0 = src.Wrap0;
            dest.Wrap1 = src.Wrap1;
            dest.Wrap10 = src.Wrap10;
            dest.Wrap11 = src.Wrap11;
            dest.Wrap12 = src.Wrap12;
            dest.Wrap13 = src.Wrap13;
            dest.Wrap14 = src.Wrap14;
            dest.Wrap15 = src.Wrap15;
            dest.Wrap2 = src.Wrap2;
            dest.Wrap3 = src.Wrap3;
            dest.Wrap4 = src.Wrap4;
            dest.Wrap5 = src.Wrap5;
            dest.Wrap6 = src.Wrap6;
            dest.Wrap7 = src.Wrap7;
            dest.Wrap8 = src.Wrap8;
            dest.Wrap9 = src.Wrap9;
        }
    }
}
