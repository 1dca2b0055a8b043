using System;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Slots.Common;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot141.Jackpot;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Jackpot
{
    /// <summary>
    /// Machine 177's jackpot panel on the panels' framework (its helper's six jackpots, won by its rapid fire icons,
    /// dimmed in free spins). Its wheel's jackpot sector wins the platinum jackpot (BonusJackpotWin): the item shows for
    /// the config's shift duration, then its popup, and the scatter ends with its counter's value paid (the footer showing
    /// it with the spin's win).
    /// </summary>
    internal class Slot177JackpotComponent : BaseSingleEngineJackpotPanelComponent, IListener<BonusEndEvents.BonusJackpotWin>
    {
        private readonly IJackpotConfig _config;

        public Slot177JackpotComponent(Slot177JackpotPanelHelper helper, IJackpotConfig config) : base(helper)
        {
            _config = config;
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

        public async void Handle(BonusEndEvents.BonusJackpotWin message)
        {
            var item = _jackpotItems.First(jackpot => jackpot.StateId == Slot177Constants.PlatinumJackpotId);
            item.WinAmount = (long)Math.Round(item.CurValue);
            HighlightItem(item);
            try
            {
                await GameTimer.Wait(_config.JackpotShiftDuration, token: MachineEnvironment.CancellationTokenSource.Token);
                await ShowPopupAsync(item);
            }
            catch (OperationCanceledException)
            {
            }

            StopHighlightItems();
            var response = GameStateMachine.Scatter.CurrentResponse;
            response.IsScatter = false;
            response.ScatterType = null;
            // (The spin's win was told as its reels stopped: the slot is told the jackpot, the footer shows both.)
            MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(item.WinAmount, 0));
            MachineEnvironment.Footer?.SetWin(item.WinAmount + response.WinAmount);
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.BonusFinished>();
            MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
            GameStateMachine.Resume();
        }
    }
}
