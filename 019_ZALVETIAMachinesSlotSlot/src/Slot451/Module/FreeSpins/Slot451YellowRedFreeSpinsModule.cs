/*
 * Registers the yellow-red set of free-spins stage processors with Autofac, each as one instance
 * per lifetime scope and given the string "5" as its typed string parameter. It reuses the yellow
 * begin, recovery and end processors and the double pre-processor and processor, and adds
 * yellow-red post-processing and re-trigger types. As a result, the yellow and yellow-red modules
 * differ only in those two types and in the string value.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Common;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Yellow;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.YellowRed;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module.FreeSpins
{
    public class Slot451YellowRedFreeSpinsModule : global::Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            RegisterRegularFreeSpins(builder);
        }

        private void RegisterRegularFreeSpins(ContainerBuilder builder)
        {
            // The begin processor is the yellow type, configured here by "5" instead of "1".
            builder.RegisterType<Slot451BeginYellowFreeSpinsProcessor>()
                .As<IBeginFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 5.ToString()));
            builder.RegisterType<Slot451RecoveryYellowFreeSpinsProcessor>()
                .As<IRecoveryFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 5.ToString()));
            // Uses the named start action; a provider missing under "DoubleFsStartAction" makes
            // Autofac fail when this processor is resolved.
            builder.RegisterType<Slot451DoubleFreeSpinsPreProcessor>()
                .As<IFreeSpinsPreProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>("DoubleFsStartAction"))
                .WithParameter(new TypedParameter(typeof(string), 5.ToString()));
            // The yellow-red post-processor is one of the two stages that differ from the yellow
            // module.
            builder.RegisterType<Slot451YellowRedFreeSpinsPostProcessor>()
                .As<IFreeSpinsPostProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 5.ToString()));
            // The re-trigger processor is the other yellow-red-specific stage.
            builder.RegisterType<Slot451YellowRedFreeSpinsReTriggerProcessor>()
                .As<IFreeSpinsReTriggerProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 5.ToString()));
            // The spin processor gets the stop action by name, the same way as in the yellow
            // module.
            builder.RegisterType<Slot451DoubleFreeSpinsProcessor>()
                .As<IFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>("DoubleFsStopAction"))
                .WithParameter(new TypedParameter(typeof(string), 5.ToString()));
            // The end processor is the yellow type, configured here with "5".
            builder.RegisterType<Slot451YellowEndFreeSpinsProcessor>()
                .As<IEndFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 5.ToString()));
        }

    }
}
