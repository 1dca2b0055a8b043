/*
 * Wires up the respin mode that combines double respins with a multiplier. A chest-flow
 * post-processor is registered under the name held in the constant. That name is then used to
 * inject it into a chest-flow processor, which is itself registered under the same name. The begin
 * and main respin processors receive that chest-flow processor. The begin, end and recovery
 * processors share the sticky controllers resolved by name. Because every link uses a named
 * service, each processor gets these specific implementations rather than the default registration
 * for its interface.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpins.Processors;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpinsWithMultiplier.Processors;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.DoubleRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRsWithMultiplier;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    public class Slot409DoubleRsWithMultiplierModule : Autofac.Module
    {
        /// <summary>
        /// nameof yields the string "DoubleReSpinsWithMultiplier", and every registration and
        /// lookup in this module uses this constant as its key. Changing the value therefore keeps
        /// the named links consistent.
        /// </summary>
        public const string DoubleReSpinsWithMultiplier = nameof(DoubleReSpinsWithMultiplier);

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterModule<Slot409StickyMultiplierDoubleRsLogicModule>();
            RegisterRegularReSpins(builder);
            // With no lifetime given, Autofac builds a new instance on each resolve. Because the
            // registration is only named, it is reached solely through the ForNamed lookup for the
            // chest-flow processor below.
            builder.RegisterType<Slot409RsChestFlowWithMultiplierPostProcessor>()
                .Named<ISlot409ChestFlowPostProcessor>(DoubleReSpinsWithMultiplier)
                .WithParameter(
                    ResolvedParameter.ForNamed<Slot409StickyIconsMultiplierController>(
                        "StickyDoubleReSpinsWithMultiplier"));
            // One instance per lifetime scope, so within a scope the begin and main respin
            // processors share the same chest-flow processor and any state it holds.
            builder.RegisterType<Slot409DoubleRsChestFlowProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(
                    ResolvedParameter.ForNamed<ISlot409ChestFlowPostProcessor>(DoubleReSpinsWithMultiplier)
                ).WithParameter(
                    ResolvedParameter.ForNamed<ISlot409StickyIconsProvider>("DoubleReSpins")
                )
                .Named<ISlot409RsChestFlowProcessor>(DoubleReSpinsWithMultiplier);
        }

        private void RegisterRegularReSpins(ContainerBuilder builder)
        {
            // TypedParameter matches a constructor parameter by exact type. The int 2 goes to an
            // int parameter and the string "3" (from 3.ToString()) goes to a string parameter. If
            // a constructor had two parameters of one of these types, both would get the same
            // value.
            builder.RegisterType<Slot409DoubleBeginReSpinsWithMultiplierProcessor>()
                .As<IBeginReSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(
                    ResolvedParameter.ForNamed<ISlot409RsChestFlowProcessor>(DoubleReSpinsWithMultiplier)
                ).WithParameter(
                    ResolvedParameter.ForNamed<Slot409StickyIconsMultiplierController>(
                        "StickyDoubleReSpinsWithMultiplier")
                ).WithParameter(
                    ResolvedParameter.ForNamed<ISlot409StickyIconsController>(
                        "StickyDoubleReSpins")
                ).WithParameter(
                    TypedParameter.From(2)).WithParameter(TypedParameter.From(3.ToString()));
            // Unlike the begin processor, this one also receives the action controller named
            // "StopAction".
            builder.RegisterType<Slot409DoubleReSpinsProcessor>()
                .As<IReSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(
                    ResolvedParameter.ForNamed<ISlot409RsChestFlowProcessor>(DoubleReSpinsWithMultiplier)
                ).WithParameter(
                    ResolvedParameter.ForNamed<ISlot409StickyIconsController>(
                        "StickyDoubleReSpins")
                ).WithParameter(
                    ResolvedParameter.ForNamed<IMultipleSlotActionExecutionController>("StopAction")
                ).WithParameter(TypedParameter.From(3.ToString()));
            // The int 2000 reaches the constructor's int parameter through the same by-type
            // matching.
            builder.RegisterType<Slot409DoubleEndReSpinsWithMultiplierProcessor>()
                .As<IEndReSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(
                    ResolvedParameter.ForNamed<Slot409StickyIconsMultiplierController>(
                        "StickyDoubleReSpinsWithMultiplier")
                ).WithParameter(
                    ResolvedParameter.ForNamed<ISlot409StickyIconsController>(
                        "StickyDoubleReSpins")
                ).WithParameter(
                    TypedParameter.From(2000)).WithParameter(TypedParameter.From(3.ToString()));
            builder.RegisterType<Slot409DoubleRecoveryReSpinsWithMultiplierProcessor>()
                .As<IRecoveryReSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(
                    ResolvedParameter.ForNamed<Slot409StickyIconsMultiplierController>(
                        "StickyDoubleReSpinsWithMultiplier")
                ).WithParameter(
                    ResolvedParameter.ForNamed<ISlot409StickyIconsController>(
                        "StickyDoubleReSpins")
                ).WithParameter(TypedParameter.From(3.ToString()));
            
            // The pre-processor receives the action controller named "StartAction", while the main
            // processor above receives "StopAction".
            builder.RegisterType<Slot409DoubleReSpinsPreProcessor>()
                .As<IReSpinsPreProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(
                    ResolvedParameter.ForNamed<IMultipleSlotActionExecutionController>("StartAction")
                ).WithParameter(TypedParameter.From(3.ToString()));
        }
    }
}
