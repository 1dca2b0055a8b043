/*
 * Fixes the generic skinner to the standard position and UV interpolators.
 */
namespace Evtero.Scene.V3 {
    public class SkinnerNode: SkinnerNode<Graphics.SkinnedPositionInterpolator, Graphics.SkinnedUvInterpolator> {
        public SkinnerNode(Game game, Content.IContentManager manager) : base(game, manager) {}
    }
}
