using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot141.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot101.Jackpot
{
    /// <summary>
    /// Machine 101's jackpot panel, on the jackpot panels' framework as 151's: its jackpots (four, invented) counted from
    /// the first progressive state, active out of free spins, no reel icon of its own (its jackpot icon is the slot's,
    /// <see cref="Slot101JackpotIconComponent"/>); a won jackpot shows its item, then the shared jackpot popup, and the
    /// win that 101's footer held back is sent.
    /// </summary>
    internal class Slot101JackpotPanelComponent : BaseSingleEngineJackpotPanelComponent
    {
        public Slot101JackpotPanelComponent() : base(new Slot101JackpotPanelHelper())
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

        private class Slot101JackpotPanelHelper : BaseJackpotPanelHelper, IBaseJackpotPanelHelper
        {
            public int JackpotsCount => 4;

            public bool IsJackpotActive(int freeSpinsModeId) => freeSpinsModeId == NoFreeSpinsModeId;

            public override bool IsJackpotIcon(int icon) => false;
        }
    }
}
