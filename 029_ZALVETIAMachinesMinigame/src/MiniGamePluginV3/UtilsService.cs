using Evtero;
using Evtero.Scene.V3;
using MinigameEngine.Infrastructure.Interface;

namespace ZALVETIA.Machines.Minigame.MiniGamePluginV3
{
    /// <summary>
    /// Places the mini game engine's round scenes. The rounds are authored in the slot's
    /// coordinates and sit under the mini game's root, which the host places: a round goes at
    /// its parent's origin. Popups are drawn just under the footer.
    /// </summary>
    public class UtilsService : ICommonService
    {
        public const int DefaultFooterDrawOrder = 1000;

        public void CenterSceneFullPosition(AbstractNode roundScene, Game game)
        {
            roundScene.TransformModel.Position = Vector2D.Zero;
        }

        public void CenterScene(AbstractNode roundScene, Game game)
        {
            roundScene.TransformModel.Position = Vector2D.Zero;
        }

        public void FixSlotCoordinateSystemPosition(AbstractNode roundScene)
        {
            roundScene.TransformModel.Position = Vector2D.Zero;
        }

        public int FooterDrawOrder => DefaultFooterDrawOrder;
    }
}
