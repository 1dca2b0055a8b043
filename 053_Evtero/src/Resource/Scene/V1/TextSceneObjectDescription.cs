/*
 * Text placement: a font name, the text, its alignment, a clip flag and a StretchMode for its
 * dimensions.
 */
using Evtero.Json.Legacy;
using Evtero.Renderers;

namespace Evtero.Resource.Scene.V1
{
    public class TextSceneObjectDescription : PlaceHolderDescription
    {
        [JSONValue(Name = "font")]
        public string FontName;

        [JSONValue(Name = "text")]
        public string Text;

        [JSONValue(Name = "horizontalAlignment")]
        public HAlignment HorizontalAlignment;

        [JSONValue(Name = "verticalAlignment")]
        public VAlignment VerticalAlignment;

        /// <summary>
        /// By default the text is centred both ways, is not clipped and uses StretchMode.None.
        /// </summary>
        public TextSceneObjectDescription()
        {
            HorizontalAlignment = HAlignment.Center;
            VerticalAlignment = VAlignment.Center;
            DimensionSource = StretchMode.None;
            Clip = false;
        }

        /// <summary>
        /// Clip and DimensionSource are auto-properties, unlike the JSON fields elsewhere.
        /// </summary>
        [JSONValue(Name = "clip")]
        public bool Clip
        {
            get;
            set;
        }

        [JSONValue(Name = "dimensionSource")]
        public StretchMode DimensionSource { get; set; }
    }
}
