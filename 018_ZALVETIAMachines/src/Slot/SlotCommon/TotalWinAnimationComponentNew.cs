using Evtero.Utils;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using Slots.Common.Scene.Resources;
using CoreSpinResponse = ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The free spins' total win on the footer of the machines built from the container (the footer and the total
    /// win's count-up handed in): as free spins begin the footer's total win text shows their total and its free spins'
    /// texts show; after each free spin that won the total counts up to the answer's; before free spins won in regular
    /// play end, the texts hide and the counted total is cleared. The machines' own versions change each step.
    /// </summary>
    public class TotalWinAnimationComponentNew : SlotComponent, IRunnerComponent
    {
        protected readonly IFaceliftFeatureChecker _faceliftFeatureChecker;
        protected readonly IFooterFreeSpinsTotalWinController _totalWinController;
        protected SlotStateProvider _slotState;

        public TotalWinAnimationComponentNew(IFooterWithTotalWin footer, IFooterFreeSpinsTotalWinController totalWinController,
            IFaceliftFeatureChecker faceliftFeatureChecker)
        {
            Footer = footer;
            _totalWinController = totalWinController;
            _faceliftFeatureChecker = faceliftFeatureChecker;
        }

        protected IFooterWithTotalWin Footer { get; }

        public override void Initialize()
        {
            base.Initialize();
            _slotState = MachineEnvironment.SlotState;
            _slotState.StartGeneralFreeSpins += SlotStateOnStartGeneralFreeSpins;
            _slotState.BeforeStopFreeSpins += SlotStateOnBeforeStopFreeSpins;
        }

        public override void Unsubscribe()
        {
            if (_slotState != null)
            {
                _slotState.StartGeneralFreeSpins -= SlotStateOnStartGeneralFreeSpins;
                _slotState.BeforeStopFreeSpins -= SlotStateOnBeforeStopFreeSpins;
            }
            base.Unsubscribe();
        }

        /// <summary>After a free spin of regular play that won, the total counts up to the answer's.</summary>
        public virtual void Run(ZALVETIA.Machines.Core.Awaiter<bool> awaiter)
        {
            var last = LastResponse;
            if (_slotState != null && _slotState.IsRegularFreespins && last != null && last.WinAmount > 0)
            {
                _totalWinController.StartDigitAnimation((long)last.FreeSpinsAmount);
            }
        }

        void IRunnerComponent.Run(ReelsEngine.Awaiter<bool> awaiter)
        {
            Run(null);
        }

        protected virtual void OnStartGeneralFreeSpins(CoreSpinResponse spinResponse)
        {
            if (spinResponse == null)
            {
                return;
            }
            _totalWinController.CurrentTotalWin = (long)spinResponse.FreeSpinsAmount;
            Footer.TotalWinText.TextRenderer.Text = ((long)spinResponse.FreeSpinsAmount).ToCommaSeparatedString();
            Footer.SetActiveFreeSpinsTexts(true);
        }

        protected void SlotStateOnBeforeStopFreeSpins(SpinResponse spinResponse)
        {
            Footer.SetActiveFreeSpinsTexts(false);
            _totalWinController.ResetCurrentTotalWin();
        }

        private void SlotStateOnStartGeneralFreeSpins(SpinResponse spinResponse)
        {
            OnStartGeneralFreeSpins(spinResponse as CoreSpinResponse);
        }
    }
}
