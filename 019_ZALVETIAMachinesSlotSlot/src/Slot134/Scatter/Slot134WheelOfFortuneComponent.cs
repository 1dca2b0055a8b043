using System;
using System.Threading.Tasks;
using Evtero.Ext;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Scatter;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    /// <summary>
    /// The wheel of fortune as the scatter: on a spin whose mini game is the wheel's, its round is set up for the bet and
    /// the slot's scale, shown and played; the reels' animations stop, and a prize of coins is paid by the coins'
    /// popup, any other prize (free spins, a bonus) goes on as the scatter's.
    /// </summary>
    public class Slot134WheelOfFortuneComponent : FreeSpinsOrMinigameScatterComponent
    {
        private readonly Slot134WheelOfFortuneBonus _bonus;

        public Slot134WheelOfFortuneComponent(Slot134WheelOfFortuneBonus bonus) : base(bonus)
        {
            _bonus = bonus;
        }

        protected override async void ScatterOnEntered()
        {
            if (SpinResult == null || !_bonus.BonusIds.Contains(SpinResult.minigameId))
            {
                return;
            }

            try
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
                await _bonus.SetRoundParametersAsync(MachineEnvironment.BetManager, MachineEnvironment.SlotScene.GetTransformModel().Scale,
                    MachineEnvironment.CancellationTokenSource);
                await _bonus.ShowAsync();
                var result = await _bonus.Run(SpinResult);
                MachineEnvironment.ReelEngine.StopAllAnimations();
                if (result.ProgressivePrize > 0)
                {
                    await ProcessCoinsResultAsync(result);
                }
                else
                {
                    ProcessResult(result);
                }
            }
            catch (OperationCanceledException)
            {
                _bonus.CleanResources();
            }
        }

        /// <summary>The coins' popup pays the prize with the spin's win and ends the scatter.</summary>
        protected virtual async Task ProcessCoinsResultAsync(SlotBonusResult result)
        {
            using (var coins = new Slot134CoinsComponent(MachineEnvironment))
            {
                await coins.LoadAsync();
                await coins.ProcessAsync(result, GameStateMachine.Scatter.CurrentResponse, MachineEnvironment.CancellationTokenSource.Token);
            }
        }
    }
}
