/*
 * Describes the placement and look shared by the sprite, text, mask, particle, video and widget
 * descriptions, which all derive from it. It covers size, parent, visibility, position with
 * drawing order and alignment, scale, origin, rotation, skew, colour adjustments, touch area,
 * effect, GPU state names and animation.
 */
using Evtero.Json.Legacy;
using Evtero.Renderers;

namespace Evtero.Resource.Scene.V1
{
    public class PlaceHolderDescription : SceneObjectDescription
    {
        [JSONValue(Name = "size")]
        public SizeDescription Size;

        [JSONValue(Name = "parent")]
        public string Parent;

        [JSONValue(Name = "visible")]
        public bool Visible;

        /// <summary>
        /// The z key and the two alignment keys carry the position prefix but go into fields
        /// separate from Position.
        /// </summary>
        [JSONValue(Name = "position:z")]
        public int DrawingOrder;

        [JSONValue(Name = "position")]
        public Vector2DDescription Position;

        [JSONValue(Name = "position:horizontalAlignment")]
        public HAlignment HorizontalPositionAlignment;

        [JSONValue(Name = "position:verticalAlignment")]
        public VAlignment VerticalPositionAlignment;

        [JSONValue(Name = "scale")]
        public Vector2DDescription Scale;

        [JSONValue(Name = "origin")]
        public Vector2DDescription Origin;

        [JSONValue(Name = "rotate")]
        public float Angle;

        [JSONValue(Name = "skew")]
        public Vector2DDescription Skew;

        [JSONValue(Name = "color")]
        public ColorDescription Color;

        [JSONValue(Name = "brightness")]
        public float Brightness;

        [JSONValue(Name = "contrast")]
        public float Contrast;

        [JSONValue(Name = "saturation")]
        public float Saturation;

        [JSONValue(Name = "hue")]
        public float Hue;

        [JSONValue(Name = "touchArea")]
        public RectangleDescription TouchArea;

        [JSONValue(Name = "effect")]
        public string Effect;

        [JSONValue(Name = "gpuStates")]
        public string[] GpuStates;

        [JSONValue(Name = "animation")]
        public string Animation;


        /// <summary>
        /// Defaults are visible, scale 1,1, contrast and saturation 1, brightness and hue 0, opaque
        /// white and an empty GpuStates array. Every sub-object is created so that TypesExtensions
        /// can read its members directly. Parent, Effect and Animation stay null.
        /// </summary>
        public PlaceHolderDescription()
        {
            Visible = true;
            Position = new Vector2DDescription();
            TouchArea = new RectangleDescription();
            Scale = new Vector2DDescription(1f, 1f);
            Origin = new Vector2DDescription();
            Color = new ColorDescription();
            Brightness = 0f;
            Contrast = 1f;
            Saturation = 1f;
            Hue = 0f;
            Size = new SizeDescription();
            GpuStates = new string[0];
            Skew = new Vector2DDescription();
        }
    }
}
