/*
 * Computes a world colour as its own colour multiplied by the parent transform's world colour.
 * Dirty is a bit set in which 4 marks a colour change; recomputing happens when that bit is set
 * here or in the parent's WorldDirty, and then every bit is cleared.
 */
namespace Evtero.Models
{
    public class ColorModel : AbstractModel
    {
        internal Color color;
        internal Color worldColor;
        public byte Dirty;

        public ColorModel()
        {
            color = Color.White;
            Dirty = 4;
        }

        public Color Color
        {
            get => color;
            set
            {
                color = value;
                Dirty |= 4;
            }
        }

        public Color WorldColor
        {
            get => worldColor;
        }

        public void CalculateWorldParams(TransformModel parentModel)
        {
            if (((Dirty | parentModel.WorldDirty) & 4) != 0)
            {
                Color.Multiply(ref color, ref parentModel.WorldColor, out worldColor);
                Dirty = 0;
            }
        }
    }
}
