/*
 * Raises a big-win event when a bonus game, or its recovery, exits. The event uses the win type
 * from the last BonusEnded message and the win amount of the response passed on exit. It builds on
 * the Slot240 component, so the end-of-free-spins handling and the last-respin suppression still
 * apply.
 */
using ZALVETIA.Machines.Slot.SlotCommon.Slot237;
using ZALVETIA.Machines.Slot.Slot.Slot240;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot237
{
    internal class Slot237BigWinComponent : Slot240BigWinComponent,
        IListener<Slot237Events.BonusEnded>
    {
        /// <summary>
        /// Win type from the most recent BonusEnded message; it stays null until one arrives, and
        /// each later message overwrites it.
        /// </summary>
        private string _bonusWinType;

        public override void Subscribe()
        {
            base.Subscribe();

            MachineEnvironment.EventAggregator.AddListener(this);
            GameStateMachine.Bonus.ParamedExited += OnBonusGameParamedExited;
            GameStateMachine.BonusRecovery.ParamedExited += OnBonusGameParamedExited;
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            
            if (GameStateMachine != null)
            {
                GameStateMachine.Bonus.ParamedExited -= OnBonusGameParamedExited;
                GameStateMachine.BonusRecovery.ParamedExited -= OnBonusGameParamedExited;
            }
            base.Unsubscribe();
        }
        
        private void OnBonusGameParamedExited(SpinResponse current, SpinResponse previous)
        {
            // The check relies on BonusEnded being handled before the exit fires; otherwise it
            // uses the win type left by an earlier bonus.
            if (BigWinCondition(_bonusWinType))
            {
                SendBigWinEvent(new Awaiter<bool>(), current.WinAmount);
            }
        }

        public void Handle(Slot237Events.BonusEnded message)
        {
            _bonusWinType = message.WinType;
        }
    }
}
