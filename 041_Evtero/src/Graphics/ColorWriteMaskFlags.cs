using Evtero.Graphics.States;

namespace Evtero.Graphics
{
    /// <summary>
    /// The channel flags of a blend description's ColorWriteMask, by channel name.
    /// </summary>
    public static class ColorWriteMaskFlags
    {
        public const ColorWriteMask Red = ColorWriteMask.R;
        public const ColorWriteMask Green = ColorWriteMask.G;
        public const ColorWriteMask Blue = ColorWriteMask.B;
        public const ColorWriteMask Alpha = ColorWriteMask.A;
    }
}
