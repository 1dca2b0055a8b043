using ReelsEngine;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.ExtraWinsComponents
{
    /// <summary>
    /// After a spin that brought level-up rewards, tells the slot game so the host shows the level up; the slot waits
    /// until the host releases the awaiter.
    /// </summary>
    public class LevelUpComponent : SlotComponent, IRunnerComponent
    {
        protected ResponseWrapper _responseWrapper;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
        }

        public virtual void Run(Awaiter<bool> awaiter = null)
        {
            if (_responseWrapper?.SpinGameResponse?.rewards != null)
            {
                awaiter?.AddRef();
                MachineEnvironment.EventAggregator.SendMessage(new ExtraWinEvents.LevelChanged(awaiter, GetLevelChangedArgs(_responseWrapper)));
            }
        }

        /// <summary>The last spin's rewards, level boost and rate-us status.</summary>
        public static LevelChangedEventArgs GetLevelChangedArgs(ResponseWrapper responseWrapper)
        {
            var response = responseWrapper?.SpinGameResponse;
            return new LevelChangedEventArgs(response?.rewards, response?.boostLevelUpInfo, response?.RateStatusEnum ?? RateStatus.None);
        }
    }
}
