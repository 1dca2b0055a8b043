/*
 * Holds a depth and stencil configuration as plain fields, with ready-made presets for depth
 * testing and for stencil marking and masking. The marking presets write reference value 1 and the
 * masking presets test against 1. A mask drawn with StencilAlwaysReplace or StencilNeverReplace is
 * therefore read back by StencilEqualKeep or StencilNotEqualKeep. Every preset sets both stencil
 * masks to all bits.
 */
using System;

namespace Evtero.Graphics.States
{
    public struct DepthStencilDescription
    {
        public bool DepthEnable;
        public bool DepthWriteEnable;
        public CompareFunction DepthFunction;

        public bool StencilEnable;
        /// <summary>
        /// This value is compared with the stencil buffer by StencilFunction, and it is the value
        /// written when an operation is Replace.
        /// </summary>
        public int ReferenceValue;
        public uint StencilMask;
        public uint StencilWriteMask;

        /// <summary>
        /// Fail applies when the stencil test fails, ZFail when the stencil test passes but the
        /// depth test fails, and ZPass when both pass.
        /// </summary>
        public StencilOperation Fail;
        public StencilOperation ZFail;
        public StencilOperation ZPass;

        public CompareFunction StencilFunction;

        /// <summary>
        /// Copies each field one by one, which gives the same result as plain struct assignment.
        /// </summary>
        public DepthStencilDescription(DepthStencilDescription stencilDescription)
        {
            DepthEnable = stencilDescription.DepthEnable;
            DepthWriteEnable = stencilDescription.DepthWriteEnable;
            DepthFunction = stencilDescription.DepthFunction;

            StencilEnable = stencilDescription.StencilEnable;
            ReferenceValue = stencilDescription.ReferenceValue;
            StencilMask = stencilDescription.StencilMask;
            StencilWriteMask = stencilDescription.StencilWriteMask;

            StencilFunction = stencilDescription.StencilFunction;

            Fail = stencilDescription.Fail;
            ZFail = stencilDescription.ZFail;
            ZPass = stencilDescription.ZPass;
        }

        /// <summary>
        /// Keeps fragments nearer than the stored depth and writes their depth; the stencil stays
        /// off.
        /// </summary>
        public static readonly DepthStencilDescription DepthLess = new DepthStencilDescription()
        {
            DepthEnable = true,
            DepthWriteEnable = true,
            DepthFunction = CompareFunction.Less,

            StencilEnable = false,
            ReferenceValue = 0,
            StencilMask = 0xFFFFFFFF,
            StencilWriteMask = 0xFFFFFFFF,

            StencilFunction = CompareFunction.Always,

            Fail = StencilOperation.Keep,
            ZFail = StencilOperation.Keep,
            ZPass = StencilOperation.Keep,

        };

        /// <summary>
        /// Reverses the depth test, keeping fragments whose depth is greater than the stored one.
        /// </summary>
        public static readonly DepthStencilDescription DepthGreater = new DepthStencilDescription()
        {
            DepthEnable = true,
            DepthWriteEnable = true,
            DepthFunction = CompareFunction.Greater,

            StencilEnable = false,
            ReferenceValue = 0,
            StencilMask = 0xFFFFFFFF,
            StencilWriteMask = 0xFFFFFFFF,

            StencilFunction = CompareFunction.Always,

            Fail = StencilOperation.Keep,
            ZFail = StencilOperation.Keep,
            ZPass = StencilOperation.Keep,

        };

        /// <summary>
        /// The stencil test always passes and depth is off, so ZPass writes 1 into the stencil
        /// wherever something is drawn.
        /// </summary>
        public static readonly DepthStencilDescription StencilAlwaysReplace = new DepthStencilDescription()
        {
            DepthEnable = false,
            DepthWriteEnable = false,
            DepthFunction = CompareFunction.Always,

            StencilEnable = true,
            ReferenceValue = 1,
            StencilMask = 0xFFFFFFFF,
            StencilWriteMask = 0xFFFFFFFF,

            StencilFunction = CompareFunction.Always,

            Fail = StencilOperation.Keep,
            ZFail = StencilOperation.Keep,
            ZPass = StencilOperation.Replace,

        };

        /// <summary>
        /// The Never test fails for every fragment, so nothing reaches the color target while Fail
        /// writes 1 into the stencil. This marks a shape's area without drawing it.
        /// </summary>
        public static readonly DepthStencilDescription StencilNeverReplace = new DepthStencilDescription()
        {
            DepthEnable = false,
            DepthWriteEnable = false,
            DepthFunction = CompareFunction.Always,

            StencilEnable = true,
            ReferenceValue = 1,
            StencilMask = 0xFFFFFFFF,
            StencilWriteMask = 0xFFFFFFFF,

            StencilFunction = CompareFunction.Never,

            Fail = StencilOperation.Replace,
            ZFail = StencilOperation.Keep,
            ZPass = StencilOperation.Keep,

        };

        /// <summary>
        /// Draws only where the stencil is not 1 and leaves the stencil unchanged.
        /// </summary>
        public static readonly DepthStencilDescription StencilNotEqualKeep = new DepthStencilDescription()
        {
            DepthEnable = false,
            DepthWriteEnable = false,
            DepthFunction = CompareFunction.Always,

            StencilEnable = true,
            ReferenceValue = 1,
            StencilMask = 0xFFFFFFFF,
            StencilWriteMask = 0xFFFFFFFF,

            StencilFunction = CompareFunction.NotEqual,

            Fail = StencilOperation.Keep,
            ZFail = StencilOperation.Keep,
            ZPass = StencilOperation.Keep,

        };

        /// <summary>
        /// Draws only where the stencil equals 1 and leaves the stencil unchanged.
        /// </summary>
        public static readonly DepthStencilDescription StencilEqualKeep = new DepthStencilDescription()
        {
            DepthEnable = false,
            DepthWriteEnable = false,
            DepthFunction = CompareFunction.Always,

            StencilEnable = true,
            ReferenceValue = 1,
            StencilMask = 0xFFFFFFFF,
            StencilWriteMask = 0xFFFFFFFF,

            StencilFunction = CompareFunction.Equal,

            Fail = StencilOperation.Keep,
            ZFail = StencilOperation.Keep,
            ZPass = StencilOperation.Keep,

        };

        /// <summary>
        /// Turns off both the depth test and the stencil test; the remaining fields hold neutral
        /// values.
        /// </summary>
        public static readonly DepthStencilDescription Disabled = new DepthStencilDescription()
        {
            DepthEnable = false,
            DepthWriteEnable = false,
            DepthFunction = CompareFunction.Always,

            StencilEnable = false,
            ReferenceValue = 0,
            StencilMask = 0xFFFFFFFF,
            StencilWriteMask = 0xFFFFFFFF,

            StencilFunction = CompareFunction.Always,

            Fail = StencilOperation.Keep,
            ZFail = StencilOperation.Keep,
            ZPass = StencilOperation.Keep,

        };
    }
}
