/*
 * Base for leaf elements: it reports minimum, preferred and free-space share per axis to a parent
 * and stores the rectangle the parent assigns. Subclasses supply the preferred size and react in
 * OnElementRectChanged. That callback runs only when the assigned rectangle differs from the
 * stored one and the element is not ignored. Boolean options are packed as bits in one flags word.
 */
using System;

namespace Evtero.Layouts
{
    public abstract class LayoutElement : ILayoutElement
    {
        [Flags]
        protected enum LayoutElementFlags
        {
            Ignore = 0x01,
            MinimumFromPreffered = 0x02,
            Collapse = 0x04,
            User = 0x08
        }

        private uint _flags;
        public Size MinimumSize;
        /// <summary>
        /// Per-axis weight used by the strategies to share space beyond the preferred size; a
        /// weight of zero takes no extra space.
        /// </summary>
        public Size FreeSpacePart;

        public Vector2D Position;
        public SizeF Size;

        protected abstract void GetPrefferedSize(out SizeF sizeF);
        protected abstract void OnElementRectChanged();

        protected LayoutElement()
        {
            // By default the preferred size doubles as the minimum, and the stored MinimumSize is
            // used only after this option is turned off.
            MinimumFromPreffered = true;
            Reset();
        }

        protected void Reset()
        {
            // These sentinel extremes will not equal an ordinary rectangle, so the next
            // SetElementRect stores its rectangle and fires OnElementRectChanged.
            Position = new Vector2D(float.MinValue, float.MaxValue);
            Size = new SizeF(float.MaxValue, float.MinValue);
        }

        protected bool IsFlagSet(uint flag)
        {
            return (_flags & flag) != 0;
        }

        protected void SetFlagsBits(bool value, uint flags)
        {
            if (value) _flags |= flags;
            else _flags &= ~flags;
        }

        public bool MinimumFromPreffered
        {
            get => IsFlagSet((uint)LayoutElementFlags.MinimumFromPreffered);
            set => SetFlagsBits(value, (uint)LayoutElementFlags.MinimumFromPreffered);
        }

        public bool Ignore
        {
            get => IsFlagSet((uint)LayoutElementFlags.Ignore);
            set => SetFlagsBits(value, (uint)LayoutElementFlags.Ignore);
        }

        public void GetElementInfo(out Elements.ElementInfo info)
        {
            if(Ignore)
            {
                info = Elements.ElementInfo.Empty;
                return;
            }

            GetPrefferedSize(out SizeF preffered);
            Size minimum = MinimumSize;
            // ToSize turns the float preferred size into the integer minimum.
            if (MinimumFromPreffered) SizeF.ToSize(ref preffered, out minimum);
            info.Width.MinimumSize = minimum.Width;
            info.Width.PrefferedSize = preffered.Width;
            info.Width.FreeSpacePart = FreeSpacePart.Width;

            info.Height.MinimumSize = minimum.Height;
            info.Height.PrefferedSize = preffered.Height;
            info.Height.FreeSpacePart = FreeSpacePart.Height;
        }
        
        public void SetElementRect(ref Vector2D position, ref SizeF size)
        {
            // A rectangle assigned while Ignore is set is still stored; only the callback is
            // skipped.
            if (!Vector2D.Equals(ref Position, ref position) || !SizeF.Equals(ref Size, ref size))
            {
                Position = position;
                Size = size;
                if (!Ignore)
                    OnElementRectChanged();
            }
        }
        
        public void GetCalculatedRect(out RectangleF rectangle)
        {
            rectangle.X = Position.X;
            rectangle.Y = Position.Y;
            rectangle.Width = Size.Width;
            rectangle.Height = Size.Height;
        }
    }
}
