using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using ZALVETIA.Machines.Slot.SlotCommon.Slot231.Slot231Events;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// A slot whose bonus game wins free spins: when the bonus game tells its prize of free spins (the mini game's
    /// FreeSpinWin), the slot's components hear that the bonus ended with free spins (BonusEndEvents.FreeSpinWin), and a slot
    /// on the reels game's own logic gets them from the bonus (GraphicsSlotGame.SetFreeSpinsFromBonus), one on a state
    /// machine on the bonus's spin; when it ends on the free spins it won (231's BonusFinish: their mode and count), they
    /// begin on the bonus's spin as the state machine leaves its bonus.
    /// </summary>
    public class FreeSpinsAfterBonusComponent : ListenerSlotComponent, IListener<ZALVETIA.Machines.Minigame.FreeSpinWin>, IListener<BonusFinish>
    {
        public void Handle(ZALVETIA.Machines.Minigame.FreeSpinWin message)
        {
            MachineEnvironment.EventAggregator.SendMessage(new BonusEndEvents.FreeSpinWin(message.FreeSpinsNumber));
            // (A slot on the reels game's own logic, 51's, leaves its bonus into them; one on a state machine, 177's, as 231's.)
            if (GameStateMachine == null)
            {
                (LoadContext.GameScene as GraphicsSlotGame<BaseReelsGame>)?.SetFreeSpinsFromBonus(message.FreeSpinsNumber);
            }
            else
            {
                BeginFreeSpins(message.FreeSpinsNumber);
            }
        }

        public void Handle(BonusFinish message)
        {
            BeginFreeSpins(message.FreeSpinsCount).freeSpinModeId = message.FreeSpinsMode;
        }

        /// <summary>The free spins begun on the bonus's spin, which the state machine takes as it leaves its bonus.</summary>
        private SpinResponse BeginFreeSpins(int count)
        {
            var response = GameStateMachine.Stop.CurrentResponse;
            response.FreeSpins = new FreeSpin { Count = count, IsBegin = true };
            response.CurrentFreeSpins = response.TotalFreeSpins = count;
            return response;
        }
    }
}
