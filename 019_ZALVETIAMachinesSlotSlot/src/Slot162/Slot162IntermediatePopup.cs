/*
 * A skippable inner-jackpot popup that sets the scene state and multiplier badge given at
 * construction. It then shows the win divided back by that multiplier.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
    using ZALVETIA.Machines.Slot.EnvironmentComponents;
    using Evtero.Ext;
    using Evtero.Utils;
    using Evtero.Scene.V2;
    using ReelsEngine.V2ToV3Migration;

    internal class Slot162IntermediatePopup : InnerJackpotPopupWithSkip
    {
        private readonly string _state;
        private readonly int _multiplier;

        public Slot162IntermediatePopup(MachineEnvironment machineEnvironment, string scenePath, string state, int multiplier)
            : base(machineEnvironment, scenePath)
        {
            _state = state;
            _multiplier = multiplier;
        }

        protected override void Initialize()
        {
            base.Initialize();
            (SceneObject as SceneObject).PostStateMachineEvent(_state);
            // With a multiplier of 0 or less, the badge keeps whatever state the scene already
            // has.
            if (_multiplier > 0)
            {
                SceneObject.FindById<SceneObject>("multiplier").PostStateMachineEvent(string.Format("x{0}", _multiplier));
            }
        }

        public override void Init(long totalWin)
        {
            base.Init(totalWin);
            // Integer division: a total of 1000 with multiplier 3 shows 333, and a multiplier of 0
            // or less shows the total unchanged.
            var baseWin = _multiplier > 0 ? totalWin / _multiplier : totalWin;
            SceneObject.FindById<BitmapTextSceneObject>("formula_text").TextRenderer.Text = baseWin.ToCommaSeparatedString();
        }

        protected override void OnBackButtonClicked()
        {
            // The back button completes the show task with false.
            ShowCompletionSource.TrySetResult(false);
        }
    }
}
