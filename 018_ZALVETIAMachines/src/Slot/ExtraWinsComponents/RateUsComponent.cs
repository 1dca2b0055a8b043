using ReelsEngine;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.ExtraWinsComponents
{
    /// <summary>
    /// After a spin whose rate-us status asks for the rating (and brought no level up, which carries the status
    /// itself), tells the slot game so the host asks the player to rate the game; the slot waits until the host
    /// releases the awaiter.
    /// </summary>
    public class RateUsComponent : SlotComponent, IRunnerComponent
    {
        private ResponseWrapper _responseWrapper;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
        }

        public virtual void Run(Awaiter<bool> awaiter = null)
        {
            var response = _responseWrapper?.SpinGameResponse;
            if (response != null && response.rewards == null && response.RateStatusEnum != RateStatus.None)
            {
                awaiter?.AddRef();
                MachineEnvironment.EventAggregator.SendMessage(new ExtraWinEvents.LevelChanged(awaiter,
                    LevelUpComponent.GetLevelChangedArgs(_responseWrapper)));
            }
        }
    }
}
