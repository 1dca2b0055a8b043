/*
 * Jackpot wheel item whose trigger only broadcasts the common jackpot-win bonus-end event and
 * returns an already completed task.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Events;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    internal class Slot197JackpotPopupComponent : Slot197WheelFeatureItemBase
    {
        public Slot197JackpotPopupComponent() : base(RandomFeatureType.Jackpot)
        {
        }

        public override Task TriggerAsync()
        {
            MachineEnvironment.EventAggregator.SendMessage<BonusEndEvents.CommonJackpotWin>();
            return Task.FromResult(0);
        }
    }
}
