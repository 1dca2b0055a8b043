/*
 * Fits content of a natural size into the element's rectangle: on each rectangle change it
 * measures the real size, gets a scale from the stretch mode and direction, aligns the scaled
 * content, and writes position, scale and an origin shift to the transform model. Subclasses
 * supply the real size; the preferred size comes from it or from the fixed field.
 */
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Layouts
{
    public abstract class StretchLayoutElement : PrefferedSizeLayoutElement
    {
        protected enum FitterFlagsBits
        {
            /// <summary>
            /// Bit 3 of the flag word that IsFlagSet and SetFlagsBits share with the base; the
            /// constructor sets it, so by default the preferred size follows the content.
            /// </summary>
            PrefferedFromReal = 1 << 3,
        }

        private StretchMode _stretchMode;
        private StretchDirection _stretchDirection;
        private HAlignment _hAlignment;
        private VAlignment _vAlignment;

        protected StretchLayoutElement()
        {
            PrefferedFromReal = true;
        }

        public bool PrefferedFromReal
        {
            get => IsFlagSet((uint)FitterFlagsBits.PrefferedFromReal);
            set => SetFlagsBits(value, (uint)FitterFlagsBits.PrefferedFromReal);
        }

        public StretchMode StretchMode
        {
            get => _stretchMode;
            // Assigning the current value returns early, so Reset runs only on a real change; the
            // other three setters do the same.
            set { if (_stretchMode == value) return; _stretchMode = value; Reset(); }
        }

        public StretchDirection StretchDirection
        {
            get => _stretchDirection;
            set { if (_stretchDirection == value) return; _stretchDirection = value; Reset(); }
        }

        public HAlignment HAlignment
        {
            get => _hAlignment;
            set { if (_hAlignment == value) return; _hAlignment = value; Reset(); }
        }

        public VAlignment VAlignment
        {
            get => _vAlignment;
            set { if (_vAlignment == value) return; _vAlignment = value; Reset(); }
        }

        protected abstract void GetRealSize(out SizeF sizeF);

        /// <summary>
        /// The base version is not called; Position is copied here along with the scale.
        /// </summary>
        protected override void OnElementRectChanged()
        {
            GetRealSize(out var realSizeF);

            Vector2D scale;
            Stretch.CalculateScale(_stretchMode, _stretchDirection, ref Size, ref realSizeF, out scale);
            realSizeF.Width *= scale.X;
            realSizeF.Height *= scale.Y;

            Vector2D offset = Vector2D.Zero;
            Alignment.AlignBounds(_hAlignment, _vAlignment, ref Size, ref realSizeF, ref offset);

            // The alignment offset is in scaled element units; dividing by the negative scale
            // turns it into an origin shift in content units, e.g. a scale of 2 and an offset of
            // 50 move the origin by -25.
            offset.X /= -scale.X;
            offset.Y /= -scale.Y;
            TransformModel.WorldTransform.Origin.X += offset.X;
            TransformModel.WorldTransform.Origin.Y += offset.Y;

            TransformModel.Position = Position;
            TransformModel.Scale = scale;
        }

        protected override void GetPrefferedSize(out SizeF sizeF)
        {
            if (PrefferedFromReal)
                GetRealSize(out sizeF);
            else
                Evtero.Size.ToSizeF(ref PrefferedSize, out sizeF);
        }
    }
}
