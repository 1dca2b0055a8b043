using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot
{
    /// <summary>
    /// A jackpot won inside the slot: its scene from the machine's package shows the total win (Init) until its skip
    /// button, or its back button, completes it. A machine's popup sets its own parts up in Initialize, which runs once,
    /// before the win is shown.
    /// </summary>
    public class InnerJackpotPopupWithSkip : ISlotPopup, IDisposable
    {
        /// <summary>The buttons and the win's text, as the scene names them.</summary>
        public const string BackButtonId = "back_button";
        public const string SkipButtonId = "skip_button";
        public const string TotalWinTextId = "total_win_text";

        protected readonly MachineEnvironment _machineEnvironment;
        protected GameComponent _backButton;
        protected GameComponent _skipButton;
        private bool _initialized;

        public InnerJackpotPopupWithSkip(MachineEnvironment machineEnvironment, string scenePath)
        {
            _machineEnvironment = machineEnvironment;
            SceneObject = Utils.Load(machineEnvironment.ResourceFactory, scenePath, machineEnvironment.SlotParams.SceneVersion);
        }

        public GameComponent SceneObject { get; }

        public TaskCompletionSource<bool> ShowCompletionSource { get; } = new TaskCompletionSource<bool>();

        protected virtual void Initialize()
        {
            _backButton = SceneObject.BfSearch(BackButtonId);
            _skipButton = SceneObject.BfSearch(SkipButtonId);
            _backButton?.SubscribeOnClicked(OnBackButtonClicked);
            _skipButton?.SubscribeOnClicked(OnSkipButtonClicked);
        }

        /// <summary>The total win the popup shows.</summary>
        public virtual void Init(long totalWin)
        {
            if (!_initialized)
            {
                _initialized = true;
                Initialize();
            }
            var text = SceneObject.BfSearch(TotalWinTextId);
            if (text != null)
            {
                text.GetFormattedTextLine().Text = totalWin.ToCommaSeparatedString();
            }
        }

        protected virtual void OnSkipButtonClicked()
        {
            ShowCompletionSource.TrySetResult(true);
        }

        /// <summary>Back skips the popup, as its skip button does.</summary>
        protected virtual void OnBackButtonClicked()
        {
            OnSkipButtonClicked();
        }

        public void Dispose()
        {
            _backButton?.UnsubscribeOnClicked(OnBackButtonClicked);
            _skipButton?.UnsubscribeOnClicked(OnSkipButtonClicked);
            ShowCompletionSource.TrySetCanceled();
        }
    }
}
