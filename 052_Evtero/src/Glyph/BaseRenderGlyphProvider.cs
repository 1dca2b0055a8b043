using Evtero.Renderers;
using System;

namespace Evtero.Glyph
{
    /// <summary>
    /// Holds the layout settings shared by text renderers; every setter that changes a value raises
    /// DirtyFlags.Params so cached layout is rebuilt, and assigning the current value leaves the
    /// flags untouched.
    /// </summary>
    public class BaseRenderGlyphProvider
    {
        internal RenderGlyphLineParameters _parameters;
        internal DirtyFlags _dirtyFlags;

        /// <summary>
        /// Starts dirty so the first use always builds layout from the parameters.
        /// </summary>
        protected BaseRenderGlyphProvider()
        {
            _dirtyFlags = DirtyFlags.Params;
        }

        /// <summary>
        /// Gets or sets the a stretch mode of a rendering object.
        /// </summary>
        public StretchMode StretchMode
        {
            set
            {
                if (_parameters.StretchMode != value)
                {
                    _dirtyFlags |= DirtyFlags.Params;
                    _parameters.StretchMode = value;
                }
            }
            get { return _parameters.StretchMode; }
        }

        /// <summary>
        /// Gets or sets the a stretch direction of a rendering object.
        /// </summary>
        public StretchDirection StretchDirection
        {
            set
            {
                if (_parameters.StretchDirection != value)
                {
                    _dirtyFlags |= DirtyFlags.Params;
                    _parameters.StretchDirection = value;
                }
            }
            get { return _parameters.StretchDirection; }
        }

        /// <summary>
        /// Gets or sets the vertical alignment of a rendering object.
        /// </summary>
        public VAlignment VerticalAlignment
        {
            set
            {
                if (_parameters.VAlignment != value)
                {
                    _dirtyFlags |= DirtyFlags.Params;
                    _parameters.VAlignment = value;
                }
            }
            get { return _parameters.VAlignment; }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of a rendering object.
        /// </summary>
        public HAlignment HorizontalAlignment
        {
            set
            {
                if (_parameters.HAlignment != value)
                {
                    _dirtyFlags |= DirtyFlags.Params;
                    _parameters.HAlignment = value;
                }
            }
            get { return _parameters.HAlignment; }
        }

        /// <summary>
        /// Gets or sets the dimensions of a rendering object.
        /// </summary>
        public Size Size
        {
            set
            {
                // Compared by reference to avoid copying the struct; only a real change marks the
                // parameters dirty.
                if (!Size.Equals(ref _parameters.Size, ref value))
                {
                    _dirtyFlags |= DirtyFlags.Params;
                    _parameters.Size = value;
                }
            }
            get { return _parameters.Size; }
        }

        /// <summary>
        /// Gets or sets whether the 2D renderer should clip overflowed rendering primitives horizontally.
        /// </summary>
        public bool HorizontalClip
        {
            set
            {
                // Compares through the getter so only a change of this one bit raises the flag;
                // the other clip bit is kept as is.
                if (HorizontalClip != value)
                {
                    _dirtyFlags |= DirtyFlags.Params;
                    if (value)
                        _parameters.Clip |= RenderGlyphLineParameters.ClipFlags.Horizontal;
                    else
                        _parameters.Clip &= ~RenderGlyphLineParameters.ClipFlags.Horizontal;
                }
            }
            get { return (_parameters.Clip & RenderGlyphLineParameters.ClipFlags.Horizontal) != 0; }
        }

        /// <summary>
        /// Gets or sets whether the 2D renderer should clip overflowed rendering primitives vertically.
        /// </summary>
        public bool VerticalClip
        {
            set
            {
                if (VerticalClip != value)
                {
                    _dirtyFlags |= DirtyFlags.Params;
                    if (value)
                        _parameters.Clip |= RenderGlyphLineParameters.ClipFlags.Vertical;
                    else
                        _parameters.Clip &= ~RenderGlyphLineParameters.ClipFlags.Vertical;
                }
            }
            get { return (_parameters.Clip & RenderGlyphLineParameters.ClipFlags.Vertical) != 0; }
        }

        /// <summary>
        /// Bit flags so further dirty reasons can be combined with Params in the same field.
        /// </summary>
        [Flags]
        internal enum DirtyFlags
        {
            None = 0,
            Params = 1 << 0,
        }
    }
}
