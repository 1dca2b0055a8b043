/*
 * Pulls in the shared fast spin module and adds a condition provider, shared per lifetime scope,
 * whose string constructor parameter receives "IsFastSpinEnabled".
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Module
{
    public class Slot442FastSpinMaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<FastSpinMaasModule>();

            builder.RegisterType<FastSpinConditionProvider>().WithParameter(TypedParameter.From("IsFastSpinEnabled"))
                .As<ISlotFastSpinConditionProvider>().InstancePerLifetimeScope();
        }
    }
}
