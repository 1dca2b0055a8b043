/*
 * Registers the processors for the blue-yellow free-spins mode, one per processor interface, each
 * shared within a lifetime scope. Every registration passes the same string "3" to the
 * constructor's string parameter. The pre-processor and main processor also need the start and
 * stop action providers that Slot451CommonFreeSpinsModule registers by name. The common module's
 * generic workers are registered against these same interfaces.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.BlueYellow;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module.FreeSpins
{
    public class Slot451BlueYellowFreeSpinsModule : Autofac.Module
    {
        /// <summary>
        /// Calls the base Load first, then adds every processor registration.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            RegisterRegularFreeSpins(builder);
        }

        private void RegisterRegularFreeSpins(ContainerBuilder builder)
        {
            // A TypedParameter of type string fills any constructor parameter of type string, so a
            // processor with two string parameters would get "3" in both.
            builder.RegisterType<Slot451BeginBlueYellowFreeSpinsProcessor>()
                .As<IBeginFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 3.ToString()));

            builder.RegisterType<Slot451RecoveryBlueYellowFreeSpinsProcessor>()
                .As<IRecoveryFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 3.ToString()));

            // The action provider is picked by name, so this resolve fails unless
            // Slot451CommonFreeSpinsModule's Load has registered the DoubleFsStartAction provider
            // in the same container.
            builder.RegisterType<Slot451DoubleFreeSpinsPreProcessor>()
                .As<IFreeSpinsPreProcessor>()
                .WithParameter(ResolvedParameter.ForNamed<ZALVETIA.Machines.Slot.Actions.ISlotActionProvider>(Slot451CommonFreeSpinsModule.DoubleFsStartAction))
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 3.ToString()));

            builder.RegisterType<Slot451BlueYellowFreeSpinsPostProcessor>()
                .As<IFreeSpinsPostProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 3.ToString()));

            builder.RegisterType<Slot451BlueYellowFreeSpinsReTriggerProcessor>()
                .As<IFreeSpinsReTriggerProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 3.ToString()));        
          
            // Same pattern as the pre-processor, but it takes the stop-action provider named
            // DoubleFsStopAction.
            builder.RegisterType<Slot451DoubleFreeSpinsProcessor>()
                .As<IFreeSpinsProcessor>()
                .WithParameter(ResolvedParameter.ForNamed<ZALVETIA.Machines.Slot.Actions.ISlotActionProvider>(Slot451CommonFreeSpinsModule.DoubleFsStopAction))
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 3.ToString()));

            // In Autofac, if another module also registers IEndFreeSpinsProcessor, a single
            // resolve returns the last registration and an enumerable resolve returns both.
            builder.RegisterType<Slot451BlueYellowEndFreeSpinsProcessor>()
                .As<IEndFreeSpinsProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(new TypedParameter(typeof(string), 3.ToString()));
        }
    }
}
