/*
 * Registers the red set of free-spins stage processors with Autofac: begin, recovery,
 * pre-processing, spin processing, post-processing, re-trigger and end. Each registration is one
 * instance per lifetime scope and receives the string "2" through a TypedParameter. The
 * pre-processor and processor also receive keyed slot action providers. If several of these
 * modules load into one container, a single resolve of an interface returns the last registration,
 * while resolving IEnumerable returns all of them.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Blue;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Common;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Red;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module.FreeSpins
{
    public class Slot451RedFreeSpinsModule : global::Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The base Load has no registrations of its own to keep, so calling it first leaves
            // nothing to override.
            base.Load(builder);
            // TypedParameter fills any constructor parameter of type string, so each processor
            // gets "2" without a named match.
            builder.RegisterType<Slot451RecoveryBlueFreeSpinsProcessor>()
                .As<IRecoveryFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), (2).ToString()));
            builder.RegisterType<Slot451EndSingleFreeSpinsProcessor>()
                .As<IEndFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), (2).ToString()));
            // ForKeyed matches both the service type and the key, so only an ISlotActionProvider
            // registered under the key "StartRegularSpin" is injected.
            builder.RegisterType<Slot451SingleFreeSpinsPreProcessor>()
                .As<IFreeSpinsPreProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForKeyed<ISlotActionProvider>("StartRegularSpin"))
                .WithParameter(new TypedParameter(typeof(string), (2).ToString()));
            // The key here is the enum value SpinType.Default, and a string key with the same text
            // would not match it. The second parameter injects the line-action provider keyed
            // "SingleSlot".
            builder.RegisterType<Slot451SingleFreeSpinsProcessor>()
                .As<IFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForKeyed<ISlotActionProvider>(SpinType.Default))
                .WithParameter(ResolvedParameter.ForKeyed<ISlotActionProvider<Actions.Lines.WinLineActionType>>("SingleSlot"))
                .WithParameter(new TypedParameter(typeof(string), (2).ToString()));
            builder.RegisterType<Slot451RedFreeSpinsPostProcessor>()
                .As<IFreeSpinsPostProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), (2).ToString()));
            builder.RegisterType<Slot451RedFreeSpinsReTriggerProcessor>()
                .As<IFreeSpinsReTriggerProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), (2).ToString()));
            // Begin is registered last, but registration order matters only when the same
            // interface is registered more than once.
            builder.RegisterType<Slot451BeginRedFreeSpinsProcessor>()
                .As<IBeginFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), (2).ToString()));
        }
    }
}
