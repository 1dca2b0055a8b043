namespace Evtero.Graphics.States
{
    /// <summary>
    /// How drawn colour is combined with the target: result = src * SourceFactor (function)
    /// dst * DestinationFactor, with its own function and factors for alpha.
    /// </summary>
    public struct BlendDescription
    {
        public bool Enable;
        public BlendFunction BlendFunction;
        public BlendFunction BlendAlphaFunction;
        public BlendFactor SourceBlendFactor;
        public BlendFactor SourceAlphaBlendFactor;
        public BlendFactor DestinationBlendFactor;
        public BlendFactor DestinationAlphaBlendFactor;
        public ColorWriteMask ColorWriteMask;

        /// <summary>
        /// Blending off: the drawn colour replaces the target.
        /// </summary>
        public static readonly BlendDescription Opaque = new BlendDescription
        {
            Enable = false,
            BlendFunction = BlendFunction.Add,
            BlendAlphaFunction = BlendFunction.Add,
            SourceBlendFactor = BlendFactor.One,
            SourceAlphaBlendFactor = BlendFactor.One,
            DestinationBlendFactor = BlendFactor.Zero,
            DestinationAlphaBlendFactor = BlendFactor.Zero,
            ColorWriteMask = ColorWriteMask.All
        };

        public static readonly BlendDescription Disabled = Opaque;

        /// <summary>
        /// Like Disabled, but nothing is written to the target.
        /// </summary>
        public static readonly BlendDescription DisabledWriteMaskNone = new BlendDescription
        {
            Enable = false,
            BlendFunction = BlendFunction.Add,
            BlendAlphaFunction = BlendFunction.Add,
            SourceBlendFactor = BlendFactor.One,
            SourceAlphaBlendFactor = BlendFactor.One,
            DestinationBlendFactor = BlendFactor.Zero,
            DestinationAlphaBlendFactor = BlendFactor.Zero,
            ColorWriteMask = ColorWriteMask.None
        };

        /// <summary>
        /// Over-blending of premultiplied colour: src + dst * (1 - src alpha).
        /// </summary>
        public static readonly BlendDescription AlphaBlend = new BlendDescription
        {
            Enable = true,
            BlendFunction = BlendFunction.Add,
            BlendAlphaFunction = BlendFunction.Add,
            SourceBlendFactor = BlendFactor.One,
            SourceAlphaBlendFactor = BlendFactor.One,
            DestinationBlendFactor = BlendFactor.InverseSourceAlpha,
            DestinationAlphaBlendFactor = BlendFactor.InverseSourceAlpha,
            ColorWriteMask = ColorWriteMask.All
        };

        /// <summary>
        /// Over-blending of straight colour: src * src alpha + dst * (1 - src alpha).
        /// </summary>
        public static readonly BlendDescription NonPremultAlphaBlend = new BlendDescription
        {
            Enable = true,
            BlendFunction = BlendFunction.Add,
            BlendAlphaFunction = BlendFunction.Add,
            SourceBlendFactor = BlendFactor.SourceAlpha,
            SourceAlphaBlendFactor = BlendFactor.One,
            DestinationBlendFactor = BlendFactor.InverseSourceAlpha,
            DestinationAlphaBlendFactor = BlendFactor.InverseSourceAlpha,
            ColorWriteMask = ColorWriteMask.All
        };
    }
}
