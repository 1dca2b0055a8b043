/*
 * Builds Slot424 fast spin on top of the shared FastSpinMaasModule. It then binds Slot424 types,
 * and a Slot383 visibility component, to the shared fast-spin service types, one instance per
 * lifetime scope. Two registrations pass a fixed string into their constructors through a
 * TypedParameter.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Module;
using ZALVETIA.Machines.Slot.Slot.Slot383.FastSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.FastSpin;
using Slots.Common.FastSpin.Configuration;
using Fs424ButtonConfigurator = ZALVETIA.Machines.Shared.Slot.FastSpin.FastSpinConditionProvider;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    public class Slot424FastSpinMaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Registered first. Autofac makes the last registration of a service its default, so
            // the As<> registrations below take precedence over any that this module makes for the
            // same services.
            builder.RegisterModule<FastSpinMaasModule>();
            
            // The alias points at the shared FastSpinConditionProvider. The TypedParameter matches
            // by type, so "IsFastSpinEnabled" goes to its string constructor parameter.
            builder.RegisterType<Fs424ButtonConfigurator>()
                .WithParameter(new TypedParameter(typeof(string), "IsFastSpinEnabled"))
                .As<ISlotFastSpinConditionProvider>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot424FastSpinDataProvider>()
                .As<Shared.Slot.FastSpin.Provider.FastSpinDataProvider>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot424FastSpinButtonController>()
                .As<FastSpinButtonController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot424FastSpinConfigurationProvider>()
                .As<IFastSpinConfigurationProvider>()
                .InstancePerLifetimeScope();

            // Registering the Slot383 type as DefaultFastSpinButtonVisibilityComponent means
            // consumers of that type receive this class. Autofac requires the class to be
            // assignable to it. "fastspin_holder" fills its string constructor parameter.
            builder.RegisterType<Slot383FastSpinButtonVisibilityComponent>()
                .WithParameter(new TypedParameter(typeof(string), "fastspin_holder"))
                .As<DefaultFastSpinButtonVisibilityComponent>()
                .InstancePerLifetimeScope();

        }
    }
}
