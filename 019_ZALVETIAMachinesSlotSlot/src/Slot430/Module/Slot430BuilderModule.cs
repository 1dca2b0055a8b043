/*
 * Autofac module on top of the Slot390 one that uses its hooks to swap in Slot430 pieces. These
 * are its own state machine module, its re-spins module, its fast-spin data provider and the
 * "Slot430MegaJackpot" social jackpot constant.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot390.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot430.Module
{
    public class Slot430BuilderModule : Slot390BuilderModule
    {
        protected override void RegisterStatemachine(ContainerBuilder builder)
        {
            builder.RegisterModule<Slot430StateMachineModule>();
        }

        protected override string GetSocialJackpotConstant()
        {
            return "Slot430MegaJackpot";
        }

        protected override void RegisterRespinModule(ContainerBuilder builder)
        {
            builder.RegisterModule<Slot430ReSpinsModule>();
        }

        protected override void RegisterFastSpinDataProvider(ContainerBuilder builder)
        {
            // Registered as the FastSpinDataProvider base type, so anything resolving that type
            // receives the Slot430 variant.
            builder.RegisterType<Slot430FastSpinDataProvider>().As<FastSpinDataProvider>().InstancePerLifetimeScope();
        }
    }
}
