/*
 * Multi-mask effect with four mask units. A MaskMode chooses Add, Multiply or Xor. MultiMaskFlags
 * holds one enable bit and one nearest bit per unit. Each unit has its own setter for a texture
 * and transform.
 */
using System;

namespace Evtero.Graphics.Effects
{
    public enum MaskMode
    {
        Add,

        Multiply,

        Xor
    }

    [Flags]
    public enum MultiMaskFlags
    {
        None,

        EnableMask1 = 0x1,

        NearestMask1 = 0x2,

        EnableMask2 = 0x4,

        NearestMask2 = 0x8,

        EnableMask3 = 0x10,

        NearestMask3 = 0x20,

        EnableMask4 = 0x40,

        NearestMask4 = 0x80,

        /// <summary>
        /// EnableAll is 0x55, the four enable bits 0x1, 0x4, 0x10 and 0x40 ORed, with no nearest
        /// bit set.
        /// </summary>
        EnableAll = 0x55
    }

    public interface IMultiMask
    {
        MaskMode Mode { get; set; }

        MultiMaskFlags MaskFlags { get; set; }

        void SetMaskUnitParameters1(
            Texture2D texture1,
            ref TransformOrigin2D transform);

        void SetMaskUnitParameters2(
            Texture2D texture1,
            ref TransformOrigin2D transform);

        void SetMaskUnitParameters3(
            Texture2D texture1,
            ref TransformOrigin2D transform);

        void SetMaskUnitParameters4(
            Texture2D texture1,
            ref TransformOrigin2D transform);
    }
}
