/*
 * Creates the "oh no" board icon from its scene resource; with no nodes or methods of its own,
 * only the scene content defines it.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.Model.DragonRun.Tiles
{
    [DynamicSceneResource("DragonRun/Boards/ohNo.object", SceneAspect.Portrait)]
    [NotUniquePerMoment(39)]
    public class OhNoRewardIconUiControl : UiControl
    {
        public OhNoRewardIconUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
        }
    }
}
