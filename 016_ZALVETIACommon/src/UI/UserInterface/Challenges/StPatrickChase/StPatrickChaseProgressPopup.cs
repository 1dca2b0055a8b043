using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase
{
    /// <summary>
    /// The St Patrick chase's progress popup: the chase progress popup's form (that of AutumnChaseProgressPopup) in its own scene.
    /// </summary>
    [SceneResource("StPatrickChase/ProgressPopup/sceneProgressPopUp.object")]
    public class StPatrickChaseProgressPopup : AutumnChaseProgressPopup
    {
        public StPatrickChaseProgressPopup(ContainerNode root) : base(root)
        {
        }
    }
}
