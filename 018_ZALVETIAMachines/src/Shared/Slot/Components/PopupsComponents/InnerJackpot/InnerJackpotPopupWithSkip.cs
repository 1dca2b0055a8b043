using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot
{
    /// <summary>
    /// The inner jackpot popup with a skip button too: its skip button, or its back button, completes it.
    /// </summary>
    public class InnerJackpotPopupWithSkip : InnerJackpotPopup
    {
        /// <summary>The skip button, as the scene names it.</summary>
        public const string SkipButtonId = "skip_button";

        protected GameComponent _skipButton;

        public InnerJackpotPopupWithSkip(MachineEnvironment machineEnvironment, string scenePath)
            : base(machineEnvironment, scenePath)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            _skipButton = SceneObject.BfSearch(SkipButtonId);
            _skipButton?.SubscribeOnClicked(OnSkipButtonClicked);
        }

        protected virtual void OnSkipButtonClicked()
        {
            ShowCompletionSource.TrySetResult(true);
        }

        /// <summary>Back skips the popup, as its skip button does.</summary>
        protected override void OnBackButtonClicked()
        {
            OnSkipButtonClicked();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _skipButton?.UnsubscribeOnClicked(OnSkipButtonClicked);
                ShowCompletionSource.TrySetCanceled();
            }
            base.Dispose(disposing);
        }
    }
}
