using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot
{
    /// <summary>
    /// A jackpot won inside the slot: its scene from the machine's package shows the total win (Init) until its back
    /// button completes it; closing the machine cancels it. A machine's popup sets its own parts up in Initialize, which
    /// runs once, before the win is shown.
    /// </summary>
    public class InnerJackpotPopup : ISlotPopup, IDisposable
    {
        /// <summary>The back button and the win's text, as the scene names them.</summary>
        public const string BackButtonId = "back_button";
        public const string TotalWinTextId = "total_win_text";

        protected readonly MachineEnvironment _machineEnvironment;
        protected GameComponent _backButton;
        protected CancellationTokenRegistration _ctsRegistration;
        private bool _initialized;

        public InnerJackpotPopup(MachineEnvironment machineEnvironment, string scenePath)
        {
            _machineEnvironment = machineEnvironment;
            SceneObject = Utils.Load(machineEnvironment.ResourceFactory, scenePath, machineEnvironment.SlotParams.SceneVersion);
            var token = machineEnvironment.CancellationTokenSource?.Token ?? CancellationToken.None;
            _ctsRegistration = token.Register(() => ShowCompletionSource.TrySetCanceled());
        }

        public GameComponent SceneObject { get; }

        public TaskCompletionSource<bool> ShowCompletionSource { get; } = new TaskCompletionSource<bool>();

        protected virtual void Initialize()
        {
            _backButton = SceneObject.BfSearch(BackButtonId);
            _backButton?.SubscribeOnClicked(OnBackButtonClicked);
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

        /// <summary>Back closes the popup.</summary>
        protected virtual void OnBackButtonClicked()
        {
            ShowCompletionSource.TrySetResult(true);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _backButton?.UnsubscribeOnClicked(OnBackButtonClicked);
                _ctsRegistration.Dispose();
            }
        }
    }
}
