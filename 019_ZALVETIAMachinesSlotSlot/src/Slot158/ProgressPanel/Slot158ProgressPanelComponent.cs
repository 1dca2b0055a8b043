/*
 * Slot158 progress panel component. It locks the panel while free spins run, unlocks it when they
 * end, and runs the progress bonus after a short wait when a spin triggers it. Unsubscribe
 * detaches the state handlers added in Subscribe and also deinitializes the panel.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Evtero.Components;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using Evtero.Ext;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot129.ProgressPanel;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using XLog;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot158.ProgressPanel
{
    internal class Slot158ProgressPanelComponent : Components.ProgressPanel.ProgressPanelComponent<Slot158ProgressPanel>
    {
        public Slot158ProgressPanelComponent(Slot158ProgressPanel progressPanel, Components.ProgressPanel.ISlotBonus progressBonus)
            : base(progressPanel, progressBonus)
        {
        }

        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.FreeSpin.ParamedEntered += OnBeginFreeSpins;
            GameStateMachine.EndOfFreeSpins.ParamedEntered += OnEndFreeSpins;
        }

        public override void Unsubscribe()
        {
            GameStateMachine.FreeSpin.ParamedEntered -= OnBeginFreeSpins;
            GameStateMachine.EndOfFreeSpins.ParamedEntered -= OnEndFreeSpins;

            _progressPanel.Deinitialize();
            base.Unsubscribe();
        }

        private void OnEndFreeSpins(SpinResponse current, SpinResponse previous)
        {
            _progressPanel.SetLock(false);
        }

        private void OnBeginFreeSpins(SpinResponse current, SpinResponse previous)
        {
            // The lock is set only when the entering response still has free spins. A FreeSpin
            // entry with an empty list leaves the lock as it was.
            if (current.FreeSpins.Count > 0)
            {
                _progressPanel.SetLock(true);
            }
        }

        protected override async Task ProgressBonus(Components.ProgressPanel.ProgressResult progressResult, ProgressiveState progressiveDto)
        {
            // Scans the checkpoints of every progressive state in SpinResult for the prize-pool
            // minigame win type, skipping null checkpoint lists and null entries.
            var hasPrizePoolMinigame = SpinResult.progressiveStates.Where(i => i.checkpoints != null).SelectMany(i => i.checkpoints).Where(i => i != null).Any(i => i.winType == "START_MINI_GAME_AND_COLLECT_COINS_PRIZE_POOL");

            if (progressResult.IsBonus || hasPrizePoolMinigame)
            {
                // Waits 500 on the game's frame pulse before running the bonus. The cast throws
                // InvalidCastException if the environment is not a ReelsEngine GameEnvironment.
                await GameTimer.Wait(500, ((ReelsEngine.BaseGame.GameEnvironment)MachineEnvironment).Game.FramePulse);
                await _progressBonus.Run(SpinResult);
                _progressPanel.OnMinigameComplete(progressiveDto);
                // The panel is told the minigame finished, with progressiveDto, before the state
                // machine resumes.
                GameStateMachine.Resume();
            }
        }

        /// <summary>
        /// Empty override, so this component sends no win message.
        /// </summary>
        protected override void SendWinMessage()
        {
        }

    }
}
