/*
 * Wires the regular re-spins-with-multiplier feature, supplying the processors that the common
 * re-spin workers resolve by interface. The chain runs from the begin and re-spin processors to a
 * conditional chest-flow processor. That processor holds an IConditionProvider and two chest-flow
 * processors of the same type that differ in their sticky-icons provider. Both share one
 * post-processor built on the multiplier controller named StickyRegularReSpinsWithMultiplier.
 * Every named service referenced here, such as RegularReSpins, StickyRegularReSpins, StopReSpin or
 * StartReSpin, must exist in the container when these types are resolved, or Autofac throws.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRsWithMultiplier;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins.Processors;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularRsWithMultiplier.Processors;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    public class Slot409RegularRsWithMultiplierModule : Autofac.Module
    {
        /// <summary>
        /// These constants are registration names used to link the registrations within this
        /// module; renaming one renames both ends consistently.
        /// </summary>
        public const string RegularReSpinsWithMultiplier = "RegularReSpinsWithMultiplier";
        public const string RegularReSpinsFromFsWithMultiplier = "RegularReSpinsFromFsWithMultiplier";
        public const string ConditionalRegularReSpinsFromFsWithMultiplier = "ConditionalRegularReSpinsFromFsWithMultiplier";

        protected override void Load(Autofac.ContainerBuilder builder)
        {
            base.Load(builder);

            // Nesting the sticky-multiplier logic module makes its registrations load whenever
            // this module loads.
            builder.RegisterModule<Slot409StickyIconsMultiplierRsLogicModule>();

            // The same processor type is registered twice under different names, varying only the
            // sticky-icons provider, RegularReSpins here versus RegularReSpinsFromFs next.
            builder
                .RegisterType<Slot409RegularRsChestFlowProcessor>()
                .WithParameter(ResolvedParameter.ForNamed<ISlot409StickyIconsProvider>("RegularReSpins"))
                .WithParameter(ResolvedParameter.ForNamed<ISlot409ChestFlowPostProcessor>(RegularReSpinsWithMultiplier))
                .InstancePerLifetimeScope()
                .Named<ISlot409RsChestFlowProcessor>(RegularReSpinsWithMultiplier);

            builder
                .RegisterType<Slot409RegularRsChestFlowProcessor>()
                .WithParameter(ResolvedParameter.ForNamed<ISlot409StickyIconsProvider>("RegularReSpinsFromFs"))
                .WithParameter(ResolvedParameter.ForNamed<ISlot409ChestFlowPostProcessor>(RegularReSpinsWithMultiplier))
                .InstancePerLifetimeScope()
                .Named<ISlot409RsChestFlowProcessor>(RegularReSpinsFromFsWithMultiplier);

            // Arguments are passed in constructor order: condition provider, regular processor,
            // then the from-free-spins processor. No lifetime is set, so Autofac's default of one
            // instance per dependency applies. Each resolve builds a new wrapper, but the inner
            // named processors are scoped and therefore shared.
            builder
                .Register(c => new Slot409ConditionalRsChestFlowProcessor(
                    c.Resolve<IConditionProvider>(),
                    c.ResolveNamed<ISlot409RsChestFlowProcessor>(RegularReSpinsWithMultiplier),
                    c.ResolveNamed<ISlot409RsChestFlowProcessor>(RegularReSpinsFromFsWithMultiplier)))
                .Named<ISlot409RsChestFlowProcessor>(ConditionalRegularReSpinsFromFsWithMultiplier);

            // Registered after its consumers, which is harmless because Autofac resolves lazily.
            // The predicate form matches the constructor argument by its type, not by its name.
            builder
                .RegisterType<Slot409RsChestFlowWithMultiplierPostProcessor>()
                .WithParameter(
                    (pi, c) => pi.ParameterType == typeof(Slot409StickyIconsMultiplierController),
                    (pi, c) => c.ResolveNamed<Slot409StickyIconsMultiplierController>("StickyRegularReSpinsWithMultiplier"))
                .Named<ISlot409ChestFlowPostProcessor>(RegularReSpinsWithMultiplier);

            RegisterRegularReSpins(builder);
        }

        /// <summary>
        /// Each As&lt;I...Processor&gt; registration is what CommonReSpinsWorker&lt;T&gt; receives
        /// for that interface. If another module also registers the same interface, the later
        /// registration wins for single resolution.
        /// </summary>
        private void RegisterRegularReSpins(Autofac.ContainerBuilder builder)
        {
            // Every constructor argument of type string receives "1" from 1.ToString(); if the
            // constructor has several string arguments, all of them get that value. The remaining
            // arguments are matched by type to the named multiplier controller, sticky controller
            // and conditional chest flow.
            builder
                .RegisterType<Slot409RegularBeginReSpinsWithMultiplierProcessor>()
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(Slot409StickyIconsMultiplierController),
                    (pi, ctx) => ctx.ResolveNamed<Slot409StickyIconsMultiplierController>("StickyRegularReSpinsWithMultiplier"))
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(ISlot409StickyIconsController),
                    (pi, ctx) => ctx.ResolveNamed<ISlot409StickyIconsController>("StickyRegularReSpins"))
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(ISlot409RsChestFlowProcessor),
                    (pi, ctx) => ctx.ResolveNamed<ISlot409RsChestFlowProcessor>(ConditionalRegularReSpinsFromFsWithMultiplier))
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(string),
                    (pi, ctx) => 1.ToString())
                .As<IBeginReSpinsProcessor>()
                .InstancePerLifetimeScope();

            // Shares the conditional chest flow with the begin processor and takes the StopReSpin
            // action provider.
            builder
                .RegisterType<Slot409RegularReSpinsProcessor>()
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(ISlot409StickyIconsController),
                    (pi, ctx) => ctx.ResolveNamed<ISlot409StickyIconsController>("StickyRegularReSpins"))
                .WithParameter(
                    (pi, c) => pi.ParameterType == typeof(ISlotActionProvider),
                    (pi, c) => c.ResolveNamed<ISlotActionProvider>("StopReSpin"))
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(ISlot409RsChestFlowProcessor),
                    (pi, ctx) => ctx.ResolveNamed<ISlot409RsChestFlowProcessor>(ConditionalRegularReSpinsFromFsWithMultiplier))
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(string),
                    (pi, ctx) => 1.ToString())
                .As<IReSpinsProcessor>()
                .InstancePerLifetimeScope();

            // Only the multiplier controller and the string argument are supplied here; any other
            // constructor arguments are resolved by type from the container.
            builder
                .RegisterType<Slot409RegularEndReSpinsWithMultiplierProcessor>()
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(Slot409StickyIconsMultiplierController),
                    (pi, ctx) => ctx.ResolveNamed<Slot409StickyIconsMultiplierController>("StickyRegularReSpinsWithMultiplier"))
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(string),
                    (pi, ctx) => 1.ToString())
                .As<IEndReSpinsProcessor>()
                .InstancePerLifetimeScope();

            // Receives both sticky controllers but no chest-flow processor.
            builder
                .RegisterType<Slot409RegularRecoveryReSpinsWithMultiplierProcessor>()
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(Slot409StickyIconsMultiplierController),
                    (pi, ctx) => ctx.ResolveNamed<Slot409StickyIconsMultiplierController>("StickyRegularReSpinsWithMultiplier"))
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(ISlot409StickyIconsController),
                    (pi, ctx) => ctx.ResolveNamed<ISlot409StickyIconsController>("StickyRegularReSpins"))
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(string),
                    (pi, ctx) => 1.ToString())
                .As<IRecoveryReSpinsProcessor>()
                .InstancePerLifetimeScope();

            // Takes the StartReSpin action provider, unlike the re-spin processor, which takes
            // StopReSpin.
            builder
                .RegisterType<Slot409RegularReSpinsPreProcessor>()
                .WithParameter(
                    (pi, c) => pi.ParameterType == typeof(ISlotActionProvider),
                    (pi, c) => c.ResolveNamed<ISlotActionProvider>("StartReSpin"))
                .WithParameter(
                    (pi, ctx) => pi.ParameterType == typeof(string),
                    (pi, ctx) => 1.ToString())
                .As<IReSpinsPreProcessor>()
                .InstancePerLifetimeScope();
        }
    }
}
