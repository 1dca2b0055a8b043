/*
 * Pulls in the shared FastSpinMaasModule and adds a FastSpinConditionProvider as the
 * ISlotFastSpinConditionProvider, one per lifetime scope.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    /// <summary>
    /// Module class for Slot451 fast spin feature implementation.
    /// </summary>
    public class Slot451FastSpinMaasModule : Autofac.Module
    {
        protected override void Load(
            ContainerBuilder builder
        )
        {
            builder.RegisterModule<FastSpinMaasModule>();

            // TypedParameter.From matches by type, so this string goes to the constructor's string
            // parameter; a second string parameter would receive the same value.
            builder.RegisterType<FastSpinConditionProvider>()
                .WithParameter(TypedParameter.From("IsFastSpinEnabled"))
                .As<ISlotFastSpinConditionProvider>()
                .InstancePerLifetimeScope();
        }
    }
}
