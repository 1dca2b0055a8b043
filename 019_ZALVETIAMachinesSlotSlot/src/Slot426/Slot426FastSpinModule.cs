/*
 * Keeps the Slot383 fast-spin module but registers the Slot426 condition registrar as the
 * IConditionRegistrar.
 */
using Autofac;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot383.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot426
{
    public class Slot426FastSpinModule : Slot383FastSpinModule
    {
        protected override void RegisterConditions(ContainerBuilder builder)
        {
            builder.RegisterType<Slot426FastSpinConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
        }
    }
}
