using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V3;

namespace Slots.Common.Utils
{
    /// <summary>
    /// The device's screen as the lobby lays out on it: the rectangle of scene space that the
    /// lobby shows. The host sets it as the display mode changes.
    /// </summary>
    public class DeviceScreen
    {
        public RectangleF LobbyCoordinateSystem { get; set; }

        /// <summary>The rectangle of scene space the machines show (their scenes were drawn for 1024x768).</summary>
        public RectangleF SlotCoordinateSystem { get; set; } = new RectangleF(0, 0, 1024, 768);

        /// <summary>Whether the screen cuts the machines' scenes at their sides (their side buttons are then hidden); the host sets it.</summary>
        public bool NeedToCutBorders { get; set; }

        /// <summary>
        /// The shape of the lobby's scene space: 4:3 where its width is nearer 4/3 of its height than 16/9 of it.
        /// </summary>
        public AspectRatio SceneAspectRatio => LobbyCoordinateSystem.Height > 0 &&
            LobbyCoordinateSystem.Width / LobbyCoordinateSystem.Height < (4f / 3f + 16f / 9f) / 2f
                ? AspectRatio.Aspect4X3 : AspectRatio.Aspect16X9;

        /// <summary>
        /// Places a popup's scene (of either version) so that its bounds part, found by id below it, stands in the
        /// middle of the projection; a scene without that part stays where it is.
        /// </summary>
        public void CenterByBounds(Rectangle projection, GameComponent scene, string boundsId)
        {
            var bounds = FindPart(scene, boundsId);
            if (bounds == null)
            {
                return;
            }

            var rect = bounds is AbstractNode node ? node.BoundingRect : ((SceneObject)bounds).BoundingRect;
            var position = bounds == scene ? new Vector2D(0f, 0f) : bounds.GetTransformModel().Position;
            scene.GetTransformModel().Position = new Vector2D(
                projection.X + projection.Width / 2f - (position.X + rect.X + rect.Width / 2f),
                projection.Y + projection.Height / 2f - (position.Y + rect.Y + rect.Height / 2f));
        }

        private static GameComponent FindPart(GameComponent part, string id)
        {
            if (part.Id == id)
            {
                return part;
            }

            IEnumerable<GameComponent> children = part is AbstractNode node ? node.Children
                : part is SceneObject sceneObject ? sceneObject.Children : Enumerable.Empty<GameComponent>();
            return children.Select(child => FindPart(child, id)).FirstOrDefault(found => found != null);
        }
    }
}
