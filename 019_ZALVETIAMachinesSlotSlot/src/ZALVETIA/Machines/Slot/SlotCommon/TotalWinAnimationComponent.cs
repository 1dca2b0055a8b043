using Evtero.Utils;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The free spins' total win on the footer: while free spins run the footer's total win text shows their total
    /// (from their start, and after each free spin that won), and its free spins' texts show; they hide as the free
    /// spins end. A footer without a total win text (IFooterWithTotalWin) shows the total as its win.
    /// </summary>
    public class TotalWinAnimationComponent : SlotComponent, IRunnerComponent
    {
        private readonly FooterComponent _footerComponent;
        private SlotStateProvider _slotState;

        public TotalWinAnimationComponent(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }

        private IFooterWithTotalWin FooterWithTotalWin => _footerComponent?.Footer as IFooterWithTotalWin;

        public override void Initialize()
        {
            base.Initialize();
            _slotState = MachineEnvironment.SlotState;
            if (_slotState != null)
            {
                _slotState.StartGeneralFreeSpins += OnStartFreeSpins;
                _slotState.StopGeneralFreeSpins += OnStopFreeSpins;
            }
        }

        public override void Unsubscribe()
        {
            if (_slotState != null)
            {
                _slotState.StartGeneralFreeSpins -= OnStartFreeSpins;
                _slotState.StopGeneralFreeSpins -= OnStopFreeSpins;
            }
            base.Unsubscribe();
        }

        /// <summary>After a free spin that won, the total so far.</summary>
        public virtual void Run(Awaiter<bool> awaiter = null)
        {
            var last = LastResponse;
            if (_slotState != null && _slotState.IsRegularFreespins && last != null && last.WinAmount > 0)
            {
                ShowTotalWin(last.FreeSpinsAmount);
            }
        }

        protected virtual void OnStartFreeSpins(SpinResponse response)
        {
            if (response == null)
            {
                return;
            }
            FooterWithTotalWin?.SetActiveFreeSpinsTexts(true);
            ShowTotalWin(response.FreeSpinsAmount);
        }

        protected virtual void OnStopFreeSpins(SpinResponse response)
        {
            FooterWithTotalWin?.SetActiveFreeSpinsTexts(false);
        }

        protected void ShowTotalWin(double totalWin)
        {
            var footer = FooterWithTotalWin;
            if (footer?.TotalWinText != null)
            {
                footer.TotalWinText.TextRenderer.Text = ((long)totalWin).ToCommaSeparatedString();
            }
            else
            {
                _footerComponent?.Footer?.SetWin((long)totalWin, totalWin);
            }
        }
    }
}
