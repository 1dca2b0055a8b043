/*
 * Registers the Blue-Red free spins mode's seven processors, each bound to the mode by its id
 * passed as a string. It mixes other kinds' processors: Blue's begin and recovery; the single
 * grid's pre-processor, spin processor and end; Red's post-processor and re-trigger. It does not
 * load the common free spins module, which the Blue module loads.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Blue;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Common;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Red;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module.FreeSpins
{
    /// <summary>
    /// Blue-Red free spins (mode 4; it has no processors of
    /// its own): the single grid, begun and restored with Blue's multiplier, each spin and re-trigger with Red's wheel; the
    /// single grid's end plays the multiplied scatters and the wheel.
    /// </summary>
    public class Slot451BlueRedFreeSpinsModule : Autofac.Module
    {
        private const int Mode = Slot451FreeSpinsConfig.BlueRedFreeSpinsModeId;

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            Register<Slot451BeginBlueFreeSpinsProcessor, IBeginFreeSpinsProcessor>(builder, Mode);
            Register<Slot451RecoveryBlueFreeSpinsProcessor, IRecoveryFreeSpinsProcessor>(builder, Mode);
            // The pre-processor gets the action keyed "StartRegularSpin", and the spin processor
            // gets the default spin type's action and the "SingleSlot" win line action. These are
            // the same keys the Blue module uses.
            Register<Slot451SingleFreeSpinsPreProcessor, IFreeSpinsPreProcessor>(builder, Mode,
                ResolvedParameter.ForKeyed<ISlotActionProvider>("StartRegularSpin"));
            Register<Slot451SingleFreeSpinsProcessor, IFreeSpinsProcessor>(builder, Mode,
                ResolvedParameter.ForKeyed<ISlotActionProvider>(SpinType.Default),
                ResolvedParameter.ForKeyed<ISlotActionProvider<Actions.Lines.WinLineActionType>>("SingleSlot"));
            // Post-processing and re-trigger come from Red, so Red's wheel follows each spin
            // although begin and recovery are Blue's.
            Register<Slot451RedFreeSpinsPostProcessor, IFreeSpinsPostProcessor>(builder, Mode);
            Register<Slot451RedFreeSpinsReTriggerProcessor, IFreeSpinsReTriggerProcessor>(builder, Mode);
            Register<Slot451EndSingleFreeSpinsProcessor, IEndFreeSpinsProcessor>(builder, Mode);
        }

        private static void Register<TProcessor, TService>(ContainerBuilder builder, int modeId, params Parameter[] parameters)
            where TProcessor : TService
        {
            // Each processor lives once per lifetime scope. The keyed parameters fill the matching
            // constructor arguments, and the mode id text fills every string argument, which
            // becomes the processor's FreeSpinsType.
            builder.RegisterType<TProcessor>().As<TService>().InstancePerLifetimeScope()
                .WithParameters(parameters)
                .WithParameter(new TypedParameter(typeof(string), modeId.ToString()));
        }
    }
}
