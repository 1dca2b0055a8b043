using Slots.Common.StagesBase;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.StartSlot;

namespace ZALVETIA.Machines.Slot.Slot.Slot354.StartSlot
{
    /// <summary>
    /// The start popup in the form the machines that name it register (442's module; 354 has no folder): the framework's
    /// start popup, which the player may not close before its animation ends.
    /// </summary>
    public class Slot354ShowStartSlotPopupController : ShowStartSlotPopupController
    {
        public Slot354ShowStartSlotPopupController(IStageHolder stageHolder, IStartSlotPopupValidator validator,
            IResponseProvider<SpinResponse> responseProvider)
            : base(stageHolder, validator, responseProvider)
        {
        }

        protected override bool IsPossibleClose => false;
    }
}
