/*
 * Pulls in the shared fast spin module and registers the condition provider, one per lifetime
 * scope.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Module
{
    public class Slot450FastSpinMaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<FastSpinMaasModule>();

            // TypedParameter hands this string to the constructor's string-typed parameter.
            builder.RegisterType<FastSpinConditionProvider>().As<ISlotFastSpinConditionProvider>()
                .WithParameter(TypedParameter.From("IsFastSpinEnabled")).InstancePerLifetimeScope();
        }
    }
}
