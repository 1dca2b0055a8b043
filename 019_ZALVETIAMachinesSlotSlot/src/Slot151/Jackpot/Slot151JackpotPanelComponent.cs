/*
 * Adapts the shared single-engine jackpot panel to this slot. It plugs in its own landing
 * calculator, takes the win animation length from Slot151Config and shows jackpot wins with the
 * Slot141 popup. Load runs base loading first, and the sound array is then sized from the slot's
 * column count.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot141.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot151.Config;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot151.Jackpot
{
    internal class Slot151JackpotPanelComponent : BaseSingleEngineJackpotPanelComponent
    {
        private readonly Slot151Config _config;

        public Slot151JackpotPanelComponent(
            Slot151Config config,
            IBaseJackpotPanelHelper helper)
            : base(helper)
        {
            _config = config;
            _landingCalculator = new Slot151LandingCalculator();
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            var columnCount = MachineEnvironment.SlotParams.SlotColumns;
            // One anticipation sound entry per reel column, so five columns give an array of five
            // empty entries.
            _anticipationSounds = new ISoundPlayerWrapper[columnCount];
        }

        protected override int GetWinAnimationTime()
        {
            return _config.JackpotWinAnimationDuration;
        }

        protected override void SwitchPanelVisibility(int freeSpinsModeId)
        {
            // The mode id argument is ignored: the base free-spins flag alone decides between
            // dimming items and clearing highlights.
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
    }
}
