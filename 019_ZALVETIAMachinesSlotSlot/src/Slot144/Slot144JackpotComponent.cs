using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot141.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot144
{
    /// <summary>
    /// Machine 144's jackpot panel of that many progressive jackpots (the server's progressives from id 1), on the
    /// panels' framework: the counters roll with the bet and each spin's answer and hold through free spins, where the
    /// panel is dimmed; a won jackpot shows its item, then its popup. No reel icon of its own wins them (its quick hits do).
    /// </summary>
    internal class Slot144JackpotComponent : BaseSingleEngineJackpotPanelComponent
    {
        public Slot144JackpotComponent(int jackpotsCount)
            : base(new JackpotPanelHelper(jackpotsCount))
        {
        }

        /// <summary>The same panel on a machine's own helper (205's).</summary>
        public Slot144JackpotComponent(IBaseJackpotPanelHelper helper)
            : base(helper)
        {
        }

        protected override void SwitchPanelVisibility(int freeSpinsModeId)
        {
            if (_isFreeSpins)
            {
                DimItems();
            }
            else
            {
                StopHighlightItems();
            }
        }

        protected override async Task ShowPopupAsync(Slot134JackpotItem item)
        {
            using (var popup = new Slot141JackpotPopup(MachineEnvironment))
            {
                popup.Init(item.StateId, item.WinAmount);
                await _slotPopupController.ShowAsync(popup);
            }
        }

        /// <summary>The panel's jackpots, active out of free spins; no icon is a jackpot icon.</summary>
        private sealed class JackpotPanelHelper : BaseJackpotPanelHelper, IBaseJackpotPanelHelper
        {
            public JackpotPanelHelper(int jackpotsCount)
            {
                JackpotsCount = jackpotsCount;
            }

            public int JackpotsCount { get; }

            public bool IsJackpotActive(int freeSpinsModeId)
            {
                return freeSpinsModeId == NoFreeSpinsModeId;
            }

            public override bool IsJackpotIcon(int icon)
            {
                return false;
            }
        }
    }
}
