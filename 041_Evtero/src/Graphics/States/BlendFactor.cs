/*
 * Names the weight that blending applies to the source or destination colour or alpha.
 */
namespace Evtero.Graphics.States
{
    /// <summary>
    /// Weights of the source and destination colour in blending. The GL-style names are aliases.
    /// </summary>
    public enum BlendFactor
    {
        /// <summary>
        /// The ten distinct members take 0 through 9 in order, so Zero is the enum's default value.
        /// </summary>
        Zero,
        One,
        SourceColor,
        InverseSourceColor,
        SourceAlpha,
        InverseSourceAlpha,
        DestinationColor,
        InverseDestinationColor,
        DestinationAlpha,
        InverseDestinationAlpha,

        /// <summary>
        /// Each alias has the same number as its long name, so they compare equal, and a switch
        /// cannot list both an alias and its target as cases.
        /// </summary>
        OneMinusSourceColor = InverseSourceColor,
        OneMinusSourceAlpha = InverseSourceAlpha,
        OneMinusDestinationColor = InverseDestinationColor,
        OneMinusDestinationAlpha = InverseDestinationAlpha,
        SrcAlpha = SourceAlpha,
        OneMinusSrcAlpha = InverseSourceAlpha,
        DstAlpha = DestinationAlpha,
        OneMinusDstAlpha = InverseDestinationAlpha,
        DstColor = DestinationColor,
        OneMinusDstColor = InverseDestinationColor,
    }
}
