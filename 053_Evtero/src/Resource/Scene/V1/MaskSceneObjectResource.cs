/*
 * Runtime form of MaskSceneObjectDescription: the placement members plus the mask's size,
 * transform, texture name and source frame, held as Size, Vector2D and Rectangle values.
 */
using Evtero.Graphics.States;

namespace Evtero.Resource.Scene.V1
{
    public class MaskSceneObjectResource : PlaceHolderResource
    {
        public Size MaskSize { get; set; }
        public Vector2D MaskPosition { get; set; }
        public Vector2D MaskScale { get; set; }
        public Vector2D MaskOrigin { get; set; }
        public float MaskAngle { get; set; }
        public Vector2D MaskSkew { get; set; }
        public string TextureName { get; set; }
        public Rectangle MaskSourceFrame { get; set; }
    }
}
