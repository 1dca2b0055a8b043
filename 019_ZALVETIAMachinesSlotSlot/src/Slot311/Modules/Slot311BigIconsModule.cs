/*
 * Wires the Slot311 big-icon services into Autofac: a holder, a stacked-icon control factory, a
 * sticky-icon animation controller, a super-stack provider and a layered calculator. Every
 * registration here is per lifetime scope. Within one scope, the detector built from the
 * stacked-icons config is the one handed to the super-stack provider. The calculator exposed to
 * callers is an outer decorator wrapping an inner one, which wraps the base calculator.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot282.Regular;
using ZALVETIA.Machines.Slot.Components.BigIcon;
using ZALVETIA.Machines.Slot.Components.BigIcon.Calculator;
using ZALVETIA.Machines.Slot.Components.BigIcon.Controller;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using ZALVETIA.Machines.Slot.Components.BigIcon.Factory;
using ZALVETIA.Machines.Slot.Slot.Slot282.StackedIcons;
using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.CashStickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot311.BigIcon;
using ZALVETIA.Machines.Slot.Slot.Slot311.Scatter.Icon;
using ZALVETIA.Machines.Slot.Slot.Slot311.StakedIcons;
using Slots.Common.Extensions.EvteRo;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Modules
{
    public class Slot311BigIconsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Pulls in the shared big-icon registrations before the Slot311-specific ones that
            // follow.
            builder.RegisterModule<ZALVETIA.Machines.Slot.Components.BigIcon.Module.BigIconModule>();

            // The string is matched by type, so it fills whichever string constructor argument
            // BigIconHolder takes. The holder is registered as its own type only, so consumers
            // must ask for BigIconHolder directly.
            builder.RegisterType<BigIconHolder>()
                .WithParameter(TypedParameter.From("stack_anim_pos"))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot282StackedIconFactory>()
                .As<IBigIconControlFactory>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot311StickyIconsAnimationController>()
                .As<IBigIconController>()
                .InstancePerLifetimeScope();

            // The stacked-icons config is resolved three times but is a single per-scope instance.
            // Both sizes go through ToEvteroSize before the detector gets them. The detector is
            // registered as its concrete type, which is how the provider below resolves it.
            builder.Register(c => new ViewReelsSuperStackDetector(c
                    .Resolve<ISlot282StackedIconsConfig>()
                    .MinimumStackSize.ToEvteroSize(),
                c.Resolve<ISlot282StackedIconsConfig>().SlotSize.ToEvteroSize(),
                c.Resolve<ISlot282StackedIconsConfig>().WildIcons))
                .InstancePerLifetimeScope();

            // Combines the Slot311 exclusion config with the detector and serves as the scope's
            // ISuperStackProvider.
            builder.Register(c => new Slot311ConditionalSuperStackProvider(
                    c.Resolve<Config.StackedIcons.ISlot311ExceptStackedIconsConfig>()
                    , c.Resolve<ViewReelsSuperStackDetector>()))
                .As<ISuperStackProvider>()
                .InstancePerLifetimeScope();

            // The calculator is layered by hand. The base BigIconCalculator is wrapped by the
            // sticky-icon decorator, which also receives the sticky wild holder, and that is
            // wrapped by the wilds decorator with the Slot311 stacked-icons config. Only the outer
            // layer is IBigIconCalculator. The base is resolved by concrete type, so it has to be
            // registered as itself.
            builder.Register(c => new Slot311StickyIconWildsCalculatorDecorator(c.Resolve<Config.StackedIcons.Slot311StackedIconsConfig>(),
                    new Slot311StickyIconBigIconCalculatorDecorator(
                        c.Resolve<BigIconCalculator>(),
                        c.Resolve<Slot290IconHolder<Slot311StickyWildControl>>()
                    )))
                .As<IBigIconCalculator>()
                .InstancePerLifetimeScope();
        }
    }
}
