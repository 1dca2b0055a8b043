/*
 * Registers the yellow set of free-spins stage processors with Autofac, each as one instance per
 * lifetime scope and each given the string "1" as its typed string parameter. The pre-processor
 * and processor share the double free-spins types and differ only by their named action provider.
 * Load only calls RegisterRegularFreeSpins, so all registrations sit in that method.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Common;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Yellow;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module.FreeSpins
{
    public class Slot451YellowFreeSpinsModule : global::Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            RegisterRegularFreeSpins(builder);
        }

        private void RegisterRegularFreeSpins(ContainerBuilder builder)
        {
            // TypedParameter supplies "1" to the constructor's string parameter, the same value
            // that every registration in this module uses.
            builder.RegisterType<Slot451BeginYellowFreeSpinsProcessor>()
                .As<IBeginFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 1.ToString()));
            builder.RegisterType<Slot451RecoveryYellowFreeSpinsProcessor>()
                .As<IRecoveryFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 1.ToString()));
            // ForNamed is a keyed lookup with a string key, so the provider must be registered
            // under the name "DoubleFsStartAction"; the pre-processor receives the start action.
            builder.RegisterType<Slot451DoubleFreeSpinsPreProcessor>()
                .As<IFreeSpinsPreProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>("DoubleFsStartAction"))
                .WithParameter(new TypedParameter(typeof(string), 1.ToString()));
            // The post-processor and re-trigger processor are yellow-specific, while the double
            // processors are shared with the yellow-red module.
            builder.RegisterType<Slot451YellowFreeSpinsPostProcessor>()
                .As<IFreeSpinsPostProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 1.ToString()));
            builder.RegisterType<Slot451YellowFreeSpinsReTriggerProcessor>()
                .As<IFreeSpinsReTriggerProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 1.ToString()));
            // The spin processor receives the stop action "DoubleFsStopAction", unlike the
            // pre-processor above, which receives the start action.
            builder.RegisterType<Slot451DoubleFreeSpinsProcessor>()
                .As<IFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>("DoubleFsStopAction"))
                .WithParameter(new TypedParameter(typeof(string), 1.ToString()));
            // The same end processor type is reused by the yellow-red module with "5".
            builder.RegisterType<Slot451YellowEndFreeSpinsProcessor>()
                .As<IEndFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 1.ToString()));
        }
    }
}
