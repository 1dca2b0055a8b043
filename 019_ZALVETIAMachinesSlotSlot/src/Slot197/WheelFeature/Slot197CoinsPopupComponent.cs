/*
 * Handles the coins prize of the wheel feature. TriggerAsync only sends a common jackpot win
 * message and completes at once. Run sums the won coin prizes and scales them by the total feature
 * value. It then waits on the autoplay game awaiter and shows the coins popup unless cancellation
 * was requested. Finally it reports the spin win plus the coins as one win event.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Slot.Slot197.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot197.Minigame;
using ReelsEngine;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Evtero.Ext;
using Events = ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    internal class Slot197CoinsPopupComponent : Slot197WheelFeatureItemBase, IRunnerComponent
    {
        private Components.PopupsComponents.SlotPopupController _slotPopupController;
        private readonly IAutoPlayGameAwaiter _awaiter;

        public Slot197CoinsPopupComponent(IAutoPlayGameAwaiter awaiter) : base(RandomFeatureType.Coins)
        {
            _awaiter = awaiter;
        }

        public override void Initialize()
        {
            base.Initialize();
            
            _slotPopupController = new Components.PopupsComponents.SlotPopupController(MachineEnvironment.EventAggregator);
        }

        public override System.Threading.Tasks.Task TriggerAsync()
        {
            MachineEnvironment.EventAggregator.SendMessage<BonusEndEvents.CommonJackpotWin>();

            return System.Threading.Tasks.Task.FromResult(0);
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            var coinsWin = GetCoinsWin();

            // If no coin prize was won, there is no popup and no win message.
            if (coinsWin <= 0)
                return;

            await _awaiter.WaitForGameFinishAsync();

            if (!MachineEnvironment.CancellationTokenSource.IsCancellationRequested)
                await ShowPopupAsync(coinsWin);

            // The win is sent even when cancellation skipped the popup.
            MachineEnvironment.EventAggregator
                .SendMessage(new Events.SlotEvents.Win(SpinResult.winAmount + coinsWin, 0));
        }

        private long GetCoinsWin()
        {
            // Falls back to the restart game response when there is no current response. The sum
            // is cast to long before multiplying: won coin prizes of 10 and 5 with a total feature
            // value of 2 give 30.
            return (long)(CurrentResponse ?? MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse)
                .GetWheelFeature()
                .Where(x => x.Won && x.Type == PrizeType.Coins).Sum(x => x.Value) * MachineEnvironment.BetManager.TotalFeatureValue;
        }

        protected async System.Threading.Tasks.Task ShowPopupAsync(long amount)
        {
            if (MachineEnvironment.CancellationTokenSource.IsCancellationRequested)
                return;
            
            using (var popup = new Slot197JackpotPopup(MachineEnvironment))
            {
                popup.InitPopup(amount, "coins");
                
                await _slotPopupController.ShowAsync(popup);
            }

            // Sent after the popup is disposed, while an early return on cancellation sends
            // nothing.
            MachineEnvironment.EventAggregator.SendMessage<Slot197Events.PrizePopupClosed>();
        }
    }
}
