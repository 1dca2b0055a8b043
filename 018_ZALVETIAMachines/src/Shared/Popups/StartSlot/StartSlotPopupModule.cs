using Autofac;

namespace ZALVETIA.Machines.Shared.Popups.StartSlot
{
    /// <summary>The slot's start as the machines' modules load it: the component that runs the start steps they register.</summary>
    public class StartSlotPopupModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<StartSlotComponent>().InstancePerLifetimeScope();
        }
    }
}
