/*
 * Jackpot win popup with a skip button, loading the doubloon jackpot scene unless another path is
 * given. After base initialization it posts the given state id, such as title_3, to every child of
 * the back and skip buttons and to the scene's jackpot object.
 */
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot184
{
    internal class Slot184JackpotPopup : InnerJackpotPopupWithSkip
    {
        private readonly string _popupStateId;
        
        public Slot184JackpotPopup(MachineEnvironment machineEnvironment, string popupStateId,
            string scenePath = "slot/popups/doubloon_jackpot/scene.object") : base(machineEnvironment, scenePath)
        {
            _popupStateId = popupStateId;
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Children that are not SceneObjects are skipped, and so is a missing jackpot object.
            _backButton.GetChildren().ForEach(child =>
            {
                (child as SceneObject)?.PostStateMachineEvent(_popupStateId);
            });
            _skipButton.GetChildren().ForEach(child =>
            {
                (child as SceneObject)?.PostStateMachineEvent(_popupStateId);
            });
            SceneObject.FindById<SceneObject>("jackpot")?.PostStateMachineEvent(_popupStateId);
        }
    }
}
