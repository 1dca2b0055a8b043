using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase
{
    /// <summary>
    /// The summary of the St Patrick chase once it is over: the autumn chase's summary popup in the
    /// St Patrick chase's scene.
    /// </summary>
    [SceneResource("StPatrickChase/StPatrickChaseCongratulationPopUp/congratulationsPopup.object")]
    public class StPatrickChaseCongratulationPopup : AutumnChaseCongratulationPopup
    {
        public StPatrickChaseCongratulationPopup(ContainerNode root) : base(root)
        {
        }
    }
}
