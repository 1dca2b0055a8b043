/*
 * Plain values for the face, outline and under layer, each with a contrast, dilate, dissolve and
 * color, plus an under-layer offset. SdfProgramDefines gives each layer one bit.
 */
using System;

namespace Evtero.Graphics
{
    public struct SdfParameters
    {
        public float FaceContrast;

        public float FaceDilate;

        public float FaceDissolve;

        public ColorF FaceColor;
        
        public float OutlineContrast;
        
        public float OutlineDilate;
        
        public float OutlineDissolve;
        
        public ColorF OutlineColor;
        
        public float UnderLayerContrast;
        
        public float UnderLayerDilate;
        
        public float UnderLayerDissolve;
        
        public Vector2D UnderLayerOffset;

        public ColorF UnderLayerColor;
    }

    public static class SdfProgramDefines
    {
        /// <summary>
        /// These bits equal ColorModulate, ColorAdd and ColorReplace in ProgramDefines, so the two
        /// sets share values.
        /// </summary>
        public const UInt64 Face = 0x0000_0000_0000_2000;

        public const UInt64 OutLine = 0x0000_0000_0000_4000;

        public const UInt64 UnderLayer = 0x0000_0000_0000_8000;
    }
}
