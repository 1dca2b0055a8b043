/*
 * Registers the fast spin feature: its data provider, a condition registrar, the button controller
 * factory, and the highlight, confirmation, animation and visibility parts. It also registers the
 * configuration provider typed Slot390FastSpinConfigurationProvider. Most parts live one per
 * lifetime scope and share state within it. The popup controller is the exception and is owned by
 * whoever resolves it. The button's visibility is tied to a named condition looked up when the
 * factory is built.
 */
using Autofac;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Shared.Slot.SlotControllerBaseInfra;
using ZALVETIA.Machines.Slot.Slot.Slot390.FastSpin;
using ZALVETIA.Machines.Slot.Slot.Slot409.FastSpin;
using JetBrains.Annotations;
using Slots.Common.Controllers;
using Slots.Common.FastSpin.Configuration;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    [UsedImplicitly]
    public class Slot409FastSpinModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Slot409FastSpinDataProvider>()
                .As<FastSpinDataProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot409FastSpinConditionRegistrar>()
                .As<IConditionRegistrar>()
                .InstancePerLifetimeScope();
            // The lambda runs at resolve time. It asks IConditionProvider for the condition keyed
            // "IsFastSpinSegmentAvailable", so that condition must be obtainable when the factory
            // is first resolved in a scope.
            builder.Register(c =>
                new SlotControllerFactory<FastSpinButtonController>(controllerFactory: c.Resolve<IControllerFactory>(),
                    visibilityCondition: c.Resolve<IConditionProvider>()
                        .GetCondition<ICondition>("IsFastSpinSegmentAvailable")))
                .As<ISlotControllerFactory>()
                .InstancePerLifetimeScope();
            // The string "highlight" fills the constructor's string parameter through by-type
            // matching.
            builder.RegisterType<FastSpinHighlightController>()
                .WithParameter(TypedParameter.From("highlight"))
                .As<FastSpinHighlightController>()
                .InstancePerLifetimeScope();
            builder.RegisterType<FastSpinButtonController>().InstancePerLifetimeScope();

            builder.RegisterType<DefaultFastSpinSpinLogicComponent>().InstancePerLifetimeScope();
            builder.RegisterType<DefaultFastSpinIdlingComponent>().InstancePerLifetimeScope();

            // ExternallyOwned means the container never disposes these popup controllers, so
            // whoever resolves one must release it. Under the default lifetime, each resolve
            // creates a new popup controller.
            builder.RegisterType<FastSpinConfirmationPopupController>().ExternallyOwned();
            builder.RegisterType<FastSpinConfirmationController>().InstancePerLifetimeScope();
            builder.RegisterType<DefaultFastSpinButtonAnimationComponent>().InstancePerLifetimeScope();
            // Registered as the base type, so anything asking for
            // DefaultFastSpinButtonVisibilityComponent receives this subclass with
            // "fastspin_holder" as its string argument.
            builder.RegisterType<Slot409FastSpinButtonVisibilityComponent>()
                .WithParameter(TypedParameter.From("fastspin_holder"))
                .As<DefaultFastSpinButtonVisibilityComponent>()
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot390FastSpinConfigurationProvider>()
                .As<IFastSpinConfigurationProvider>()
                .InstancePerLifetimeScope();
        }
    }
}
