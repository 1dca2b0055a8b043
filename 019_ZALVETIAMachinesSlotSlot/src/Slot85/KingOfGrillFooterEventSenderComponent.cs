/*
 * Suppresses the footer Win message for spins that KingOfGrillUtils reports as a grill master run;
 * other spins send Win with the response's win and free spins amounts.
 */
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    internal class KingOfGrillFooterEventSenderComponent : FooterEventSenderComponent
    {
        protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            if (!KingOfGrillUtils.IsGrillMasterRun(current))
            {
                MachineEnvironment.EventAggregator.SendMessageAsync(new Win(current.WinAmount, current.FreeSpinsAmount));
            }
        }
    }
}
