/*
 * Extends the base mega-win component to also announce mega wins that come out of bonus games.
 * Handle(BonusEnded) stores the bonus's win type. When the Bonus or BonusRecovery state exits,
 * that stored type is checked with MegaWinCondition, and if it passes, a mega-win event is sent
 * with the current response's win amount. BonusEnded therefore has to arrive before the state
 * exit. The stored type is never cleared, so a later exit without a new BonusEnded reuses the last
 * value.
 */
using ZALVETIA.Machines.Slot.Slot.Slot240;
using ZALVETIA.Machines.Slot.SlotCommon.Slot142;
using ZALVETIA.Machines.Slot.SlotCommon.Slot237;
using static ZALVETIA.Machines.Slot.SlotCommon.Slot237.Slot237Events;
using Evtero;
using Evtero.Events;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot237
{
    internal class Slot237MegaWinComponent : Slot240MegaWinComponent, IListener<BonusEnded>
    {
        private string _bonusWinType;

        public override void Subscribe()
        {
            base.Subscribe();

            // The component registers itself as a listener so Handle(BonusEnded) receives
            // messages, in addition to the base subscriptions.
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
            if (MegaWinCondition(_bonusWinType))
            {
                SendMegaWinEvent(new Awaiter<bool>(), current.WinAmount);
            }
        }

        public void Handle(BonusEnded message)
        {
            _bonusWinType = message.WinType;
        }
    }
}
