using Autofac;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Module
{
    /// <summary>
    /// A MAAS machine's fast spin: whether its spins play fast, read from the slot's condition (the machines' own
    /// fast spin modules register it again under their condition's name after this).
    /// </summary>
    public class FastSpinMaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<FastSpinConditionProvider>().As<ISlotFastSpinConditionProvider>().InstancePerLifetimeScope();
        }
    }
}
