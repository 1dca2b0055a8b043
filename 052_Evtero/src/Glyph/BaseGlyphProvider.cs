/*
 * Holds the text, glyph map and line parameters (spacing, kerning, advance) that drive glyph
 * layout, and reports every effective change through the Changed event. Each setter compares the
 * new value with the current one and does nothing when they match; otherwise it stores the value,
 * ORs the matching bits into _dirtyFlags and raises Changed. Assigning a glyph map also subscribes
 * to that map's own Changed event, so edits inside the map flow through the same path as a text
 * change.
 */
using System;

namespace Evtero.Glyph {

    public class BaseGlyphProvider {

        internal string             _text;
        internal AbstractGlyphMap   _glyphMap;
        /// <summary>
        /// Bits are only ever ORed in here, so they accumulate across changes until something
        /// resets them; for example, a LetterSpacing change followed by a Text change leaves All
        /// set.
        /// </summary>
        internal DirtyFlags         _dirtyFlags;
        internal GlyphLineParameters _parameters;

        [Flags]
        internal enum DirtyFlags {
            None = 0,
            Glyphs = 1 << 0,
            Params = 1 << 1,
            All = Glyphs | Params,
        }

        public event System.Action Changed;

        public event System.Action<AbstractGlyphMap> GlyphMapChanged;

        protected BaseGlyphProvider() {
            // New providers start with advance applied and kerning off, and with everything dirty
            // so the first layout builds from scratch.
            _parameters.Apply = GlyphLineParameters.Flags.Advance;
            _dirtyFlags = DirtyFlags.All;
        }

        public AbstractGlyphMap GlyphMap {
            get { return _glyphMap; }
            set {
                // The old map is unsubscribed before the swap so it can no longer raise events on
                // this provider; setting null still notifies listeners.
                if (_glyphMap != value) {
                    if (_glyphMap != null) {
                        _glyphMap.Changed -= OnGlyphMapChanged;
                    }
                    _glyphMap = value;
                    if (_glyphMap != null) {
                        _glyphMap.Changed += OnGlyphMapChanged;
                    }
                    OnGlyphMapChanged();
                }
            }
        }

        /// <summary>
        /// With no glyph map assigned, BaseOffset and LineHeight read as 0 rather than failing.
        /// </summary>
        public int BaseOffset {
            get {
                var map = _glyphMap;
                return map != null ? map.BaseOffset : 0;
            }
        }

        public int LineHeight {
            get {
                var map = _glyphMap;
                return map != null ? map.LineHeight : 0;
            }
        }

        public string Text {
            get { return _text; }
            set {
                // string.Equals accepts null on either side, so assigning null twice raises
                // nothing the second time.
                if (!string.Equals(_text, value)) {
                    _text = value;
                    OnGlyphsChanged();
                }
            }
        }

        public float LineSpacing {
            get { return _parameters.LineSpacing; }
            set {
                // Floats are compared exactly; since NaN never equals itself, assigning NaN raises
                // Changed every time.
                if (_parameters.LineSpacing != value) {
                    _parameters.LineSpacing = value;
                    OnParamsChanged();
                }
            }
        }

        public float LetterSpacing {
            get { return _parameters.LetterSpacing; }
            set {
                if (_parameters.LetterSpacing != value) {
                    _parameters.LetterSpacing = value;
                    OnParamsChanged();
                }
            }
        }

        public bool UseKerning {
            get { return (_parameters.Apply & GlyphLineParameters.Flags.Kerning) != 0; }
            set {
                // Comparing with the current getter value means re-setting the same state leaves
                // the flags and events untouched.
                if (UseKerning != value) {
                    if (value)
                        _parameters.Apply |= GlyphLineParameters.Flags.Kerning;
                    else
                        _parameters.Apply &= ~GlyphLineParameters.Flags.Kerning;
                    OnParamsChanged();
                }
            }
        }

        public bool UseAdvance {
            get { return (_parameters.Apply & GlyphLineParameters.Flags.Advance) != 0; }
            set {
                if (UseAdvance != value) {
                    if (value)
                        _parameters.Apply |= GlyphLineParameters.Flags.Advance;
                    else
                        _parameters.Apply &= ~GlyphLineParameters.Flags.Advance;
                    OnParamsChanged();
                }
            }
        }

        protected void OnGlyphMapChanged() {
            GlyphMapChanged?.Invoke(_glyphMap);
            OnGlyphsChanged();
        }

        protected void OnGlyphsChanged() {
            // A glyph change dirties the parameters too, while OnParamsChanged below dirties only
            // Params.
            _dirtyFlags |= DirtyFlags.All;
            DoChanged();
        }

        protected void OnParamsChanged() {
            _dirtyFlags |= DirtyFlags.Params;
            DoChanged();
        }

        protected void DoChanged() {
            Changed?.Invoke();
        }

    }

}
