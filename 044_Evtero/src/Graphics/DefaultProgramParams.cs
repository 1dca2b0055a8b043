/*
 * Parameter block for the default program: color and color adjustment, a mask and four mask units,
 * a YUV UV scale and two scalars.
 */
namespace Evtero.Graphics
{
    public struct DefaultProgramParams
    {
        public ColorF Color;
        public Vector4D ColorAdjust;
        public MaskParameters Mask;
        public MaskUnitParameters MaskUnit1;
        public MaskUnitParameters MaskUnit2;
        public MaskUnitParameters MaskUnit3;
        public MaskUnitParameters MaskUnit4;
        public Vector2D YuvUvScale;
        public float Factor;
        public float SmoothStep;
    }
}
