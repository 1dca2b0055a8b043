using Autofac;
using ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Controller;
using ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Data;

namespace ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Module
{
    /// <summary>
    /// The slot's start popup whose closing the machine chooses: the start's component (StartSlotPopupModule), which
    /// runs the start steps the machine registers, its start popup's controller and the closing structure that controller reads.
    /// </summary>
    public class DynamicCloseStartSlotPopupModule : Autofac.Module
    {
        private readonly StartSlotClosingStructureType _closingStructureType;

        public DynamicCloseStartSlotPopupModule(StartSlotClosingStructureType closingStructureType)
        {
            _closingStructureType = closingStructureType;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<StartSlotPopupModule>();
            builder.Register(c => _closingStructureType);
            builder.RegisterType<DynamicCloseShowStartSlotPopupController>().As<ShowStartSlotPopupController>().ExternallyOwned();
        }
    }
}
