/*
 * Sprite placement that adds a sprite name and a frame index. NinePatchDescription adds nothing,
 * and TileDescription adds its own alignments.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class SpriteSceneObjectDescription : PlaceHolderDescription
    {
        [JSONValue(Name = "sprite")]
        public string SpriteName;

        [JSONValue(Name = "frame")]
        public int Frame;
    }

    public class NinePatchDescription : SpriteSceneObjectDescription
    {
    }

    /// <summary>
    /// These alignments use keys without the position prefix and are separate from the base class's
    /// position alignments.
    /// </summary>
    public class TileDescription : SpriteSceneObjectDescription
    {
        [JSONValue(Name = "horizontalAlignment")]
        public Renderers.HAlignment HorizontalAlignment;

        [JSONValue(Name = "verticalAlignment")]
        public Renderers.VAlignment VerticalAlignment;
    }
}
