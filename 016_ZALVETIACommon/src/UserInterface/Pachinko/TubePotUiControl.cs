using Evtero.Ext;
using Evtero.Scene.V3;
using ZALVETIA.Common.Model.Pachinko;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Pachinko
{
    /// <summary>
    /// A tube's pot reward: shows the pot of the package type (the state named after the type, in
    /// lower case). The scene name and the pot node's id are invented.
    /// </summary>
    [SceneResource("Pachinko/tubePot.object")]
    public class TubePotUiControl : UiControl
    {
        [SceneObjectAutoInit]
        protected ControlNode _pot;

        public TubePotUiControl(AbstractNode root) : base(root)
        {
        }

        public void SetPotState(PotPackageType potPackageType)
        {
            _pot.PostStateMachineEvent(potPackageType.ToString().ToLowerInvariant());
        }
    }
}
