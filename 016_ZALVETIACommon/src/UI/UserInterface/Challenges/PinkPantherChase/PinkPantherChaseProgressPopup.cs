using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.PinkPantherChase
{
    /// <summary>
    /// The Pink Panther chase's progress popup: the chase progress popup's form (that of AutumnChaseProgressPopup) in the scene of the variant's base path (regular or Valentine).
    /// </summary>
    [DynamicSceneResource("{PinkPantherChase}/ProgressPopup/sceneProgressPopUp.object", SceneAspect.Overlay)]
    public class PinkPantherChaseProgressPopup : AutumnChaseProgressPopup
    {
        public PinkPantherChaseProgressPopup(ContainerNode root) : base(root)
        {
        }
    }
}
