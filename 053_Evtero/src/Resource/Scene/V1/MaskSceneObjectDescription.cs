/*
 * Placement description with a second transform for a mask. It adds size, position, scale, origin,
 * rotation, skew, a texture name and a source rectangle, all read from mask-prefixed keys.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class MaskSceneObjectDescription : PlaceHolderDescription
    {
        [JSONValue(Name = "maskSize")]
        public SizeDescription MaskSize;

        [JSONValue(Name = "maskPosition")]
        public Vector2DDescription MaskPosition;

        [JSONValue(Name = "maskScale")]
        public Vector2DDescription MaskScale;

        [JSONValue(Name = "maskOrigin")]
        public Vector2DDescription MaskOrigin;

        /// <summary>
        /// Read from the key maskRotate but stored as MaskAngle, in the same way that rotate feeds
        /// Angle on the base description.
        /// </summary>
        [JSONValue(Name = "maskRotate")]
        public float MaskAngle;

        [JSONValue(Name = "maskSkew")]
        public Vector2DDescription MaskSkew;

        [JSONValue(Name = "textureName")]
        public string TextureName;

        [JSONValue(Name = "maskSourceFrame")]
        public RectangleDescription MaskSourceFrame;

        /// <summary>
        /// Creates every mask sub-object so the conversion can read their members without null
        /// checks. Scale starts at 1,1 and every other value starts at zero.
        /// </summary>
        public MaskSceneObjectDescription()
        {
            MaskPosition = new Vector2DDescription();
            MaskOrigin = new Vector2DDescription();
            MaskSize = new SizeDescription();
            MaskScale = new Vector2DDescription(1f, 1f);
            MaskSourceFrame = new RectangleDescription();
            MaskSkew = new Vector2DDescription();
        }
    }
}
