using System;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Scatter
{
    /// <summary>
    /// A scatter that plays the machine's scatter bonus: as the game state machine enters its scatter on a spin whose
    /// mini game is the bonus's, the bonus plays; what it brings is played on: its mini game (a bonus), its free
    /// spins, and its prize; then the state machine takes the response again.
    /// </summary>
    public class FreeSpinsOrMinigameScatterComponent : SlotComponent
    {
        protected readonly ISlotBonus _scatterBonus;

        public FreeSpinsOrMinigameScatterComponent(ISlotBonus scatterBonus)
        {
            _scatterBonus = scatterBonus;
        }

        public override void Initialize()
        {
            base.Initialize();
            _scatterBonus.Initialize(MachineEnvironment);
        }

        public override void Subscribe()
        {
            GameStateMachine.Scatter.Entered += ScatterOnEntered;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Scatter.Entered -= ScatterOnEntered;
            }
        }

        protected virtual async void ScatterOnEntered()
        {
            if (SpinResult == null || !_scatterBonus.BonusIds.Contains(SpinResult.minigameId))
            {
                return;
            }
            try
            {
                ProcessResult(await _scatterBonus.Run(SpinResult));
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>The scatter's response goes on with what the bonus brought, its prize paid (the footer shows it with the spin's win).</summary>
        protected virtual void ProcessResult(SlotBonusResult result)
        {
            var response = GameStateMachine.Scatter.CurrentResponse;
            response.IsScatter = false;
            response.ScatterType = null;
            var info = result.ScatterInfo;
            if (info != null && info.Bonus)
            {
                response.IsBonus = true;
            }
            else if (info != null && info.FreeSpinCount > 0)
            {
                response.freeSpinModeId = info.Id;
                response.CurrentFreeSpins = info.FreeSpinCount;
                response.TotalFreeSpins = info.FreeSpinCount;
                response.FreeSpins.Count = info.FreeSpinCount;
                response.FreeSpins.IsBegin = true;
            }
            // (The spin's win was told as its reels stopped, by the footer's sender: the slot is told the prize, the footer
            // shows both.)
            if (result.ProgressivePrize > 0)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win((long)result.ProgressivePrize, 0));
                MachineEnvironment.Footer?.SetWin((long)result.ProgressivePrize + response.WinAmount);
            }
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.BonusFinished>();
            MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
            GameStateMachine.Resume();
        }
    }
}
