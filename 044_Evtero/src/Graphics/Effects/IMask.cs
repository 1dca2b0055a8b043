/*
 * Mask effect: MaskFlags holds bits, and SetMaskParameters takes a texture, source position and
 * transform.
 */
using System;

namespace Evtero.Graphics.Effects
{
    [Flags]
    public enum MaskFlags
    {
        None,

        Enable = 0x1,

        /// <summary>
        /// Enable | Nearest gives 3.
        /// </summary>
        Nearest = 0x2
    }

    public interface IMask
    {
        Graphics.Effects.MaskFlags MaskFlags { get; set; }

        void SetMaskParameters(
            Texture2D texture,
            ref Vector2D sourcePosition,
            ref TransformOrigin2D transform);
    }
}
