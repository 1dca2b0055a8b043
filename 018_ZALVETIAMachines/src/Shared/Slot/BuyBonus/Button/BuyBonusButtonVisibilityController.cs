using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.BuyBonus.Button
{
    /// <summary>
    /// The buy bonus button on the slot's scene, shown and hidden by its states (its id and states invented: no file
    /// gives them); a scene without it shows nothing.
    /// </summary>
    public class BuyBonusButtonVisibilityController : IBuyBonusButtonVisibilityController
    {
        public const string ButtonId = "buy_bonus_button";

        private readonly ISlotSceneProvider _sceneProvider;

        public BuyBonusButtonVisibilityController(ISlotSceneProvider sceneProvider)
        {
            _sceneProvider = sceneProvider;
        }

        public void ShowButton() => Button?.PostStateMachineEvent("show");

        public void HideButton() => Button?.PostStateMachineEvent("hide");

        private ControlNode Button => _sceneProvider.SlotScene?.FindById<ControlNode>(ButtonId);
    }
}
