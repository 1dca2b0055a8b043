/*
 * Registers the Blue-Red-Yellow mode's seven processors, each bound to the mode by its id passed
 * as a string. Begin, recovery and end come from Blue-Yellow, the spin's pre-processing and
 * processing from the double grid, and post-processing and re-trigger from Yellow-Red.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.BlueYellow;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Common;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.YellowRed;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module.FreeSpins
{
    /// <summary>
    /// Blue-Red-Yellow free spins (mode 6; it has no
    /// processors of its own): the double grid, begun, restored and ended with Blue-Yellow's multiplier, each spin and
    /// re-trigger with Yellow-Red's wheel.
    /// </summary>
    public class Slot451BlueRedYellowFreeSpinsModule : Autofac.Module
    {
        private const int Mode = Slot451FreeSpinsConfig.BlueRedYellowFreeSpinsModeId;

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            Register<Slot451BeginBlueYellowFreeSpinsProcessor, IBeginFreeSpinsProcessor>(builder, Mode);
            Register<Slot451RecoveryBlueYellowFreeSpinsProcessor, IRecoveryFreeSpinsProcessor>(builder, Mode);
            // The double grid's start and stop actions are resolved by the names the common module
            // declares as constants. Those names must match how that module registers the actions,
            // or resolving the processors fails.
            Register<Slot451DoubleFreeSpinsPreProcessor, IFreeSpinsPreProcessor>(builder, Mode,
                ResolvedParameter.ForNamed<ISlotActionProvider>(Slot451CommonFreeSpinsModule.DoubleFsStartAction));
            Register<Slot451DoubleFreeSpinsProcessor, IFreeSpinsProcessor>(builder, Mode,
                ResolvedParameter.ForNamed<ISlotActionProvider>(Slot451CommonFreeSpinsModule.DoubleFsStopAction));
            Register<Slot451YellowRedFreeSpinsPostProcessor, IFreeSpinsPostProcessor>(builder, Mode);
            Register<Slot451YellowRedFreeSpinsReTriggerProcessor, IFreeSpinsReTriggerProcessor>(builder, Mode);
            Register<Slot451BlueYellowEndFreeSpinsProcessor, IEndFreeSpinsProcessor>(builder, Mode);
        }

        private static void Register<TProcessor, TService>(ContainerBuilder builder, int modeId, params Parameter[] parameters)
            where TProcessor : TService
        {
            // As in the other kinds' modules: one instance per lifetime scope, with the mode id
            // text passed to each string constructor argument as the processor's free spins type.
            builder.RegisterType<TProcessor>().As<TService>().InstancePerLifetimeScope()
                .WithParameters(parameters)
                .WithParameter(new TypedParameter(typeof(string), modeId.ToString()));
        }
    }
}
