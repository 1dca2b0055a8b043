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
    /// on the reels game's own logic gets them from the bonus (GraphicsSlotGame.SetFreeSpinsFromBonus); when it
    /// ends on the free spins it won (231's BonusFinish: their mode and count), they begin on the bonus's spin as the state
    /// machine leaves its bonus.
    /// </summary>
    public class FreeSpinsAfterBonusComponent : ListenerSlotComponent, IListener<ZALVETIA.Machines.Minigame.FreeSpinWin>, IListener<BonusFinish>
    {
        public void Handle(ZALVETIA.Machines.Minigame.FreeSpinWin message)
        {
            MachineEnvironment.EventAggregator.SendMessage(new BonusEndEvents.FreeSpinWin(message.FreeSpinsNumber));
            // (A slot on the reels game's own logic, 51's, leaves its bonus into them.)
            if (GameStateMachine == null)
            {
                (LoadContext.GameScene as GraphicsSlotGame<BaseReelsGame>)?.SetFreeSpinsFromBonus(message.FreeSpinsNumber);
            }
        }

        public void Handle(BonusFinish message)
        {
            var response = GameStateMachine.Stop.CurrentResponse;
            response.FreeSpins = new FreeSpin { Count = message.FreeSpinsCount, IsBegin = true };
            response.CurrentFreeSpins = response.TotalFreeSpins = message.FreeSpinsCount;
            response.freeSpinModeId = message.FreeSpinsMode;
        }
    }
}
