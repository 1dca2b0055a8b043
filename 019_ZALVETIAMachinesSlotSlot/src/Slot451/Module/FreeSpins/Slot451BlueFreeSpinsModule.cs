using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Blue;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module.FreeSpins
{
    /// <summary>
    /// Blue free spins (mode 0, the free spins config's BlueFreeSpinsModeId; the builder module loads it
    /// first of the kinds): the single grid with the multiplier, as the Red module registers the
    /// single grid's steps. It loads the common free spins module, whose workers run the processors that each kind's
    /// module registers (no other module loads it).
    /// </summary>
    public class Slot451BlueFreeSpinsModule : Autofac.Module
    {
        private const int Mode = Slot451FreeSpinsConfig.BlueFreeSpinsModeId;

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterModule<Slot451CommonFreeSpinsModule>();
            Register<Slot451BeginBlueFreeSpinsProcessor, IBeginFreeSpinsProcessor>(builder, Mode);
            Register<Slot451RecoveryBlueFreeSpinsProcessor, IRecoveryFreeSpinsProcessor>(builder, Mode);
            Register<Slot451SingleFreeSpinsPreProcessor, IFreeSpinsPreProcessor>(builder, Mode,
                ResolvedParameter.ForKeyed<ISlotActionProvider>("StartRegularSpin"));
            Register<Slot451SingleFreeSpinsProcessor, IFreeSpinsProcessor>(builder, Mode,
                ResolvedParameter.ForKeyed<ISlotActionProvider>(SpinType.Default),
                ResolvedParameter.ForKeyed<ISlotActionProvider<Actions.Lines.WinLineActionType>>("SingleSlot"));
            Register<Slot451BlueFreeSpinsPostProcessor, IFreeSpinsPostProcessor>(builder, Mode);
            Register<Slot451BlueFreeSpinsReTriggerProcessor, IFreeSpinsReTriggerProcessor>(builder, Mode);
            Register<Slot451EndSingleFreeSpinsProcessor, IEndFreeSpinsProcessor>(builder, Mode);
        }

        private static void Register<TProcessor, TService>(ContainerBuilder builder, int modeId, params Parameter[] parameters)
            where TProcessor : TService
        {
            builder.RegisterType<TProcessor>().As<TService>().InstancePerLifetimeScope()
                .WithParameters(parameters)
                .WithParameter(new TypedParameter(typeof(string), modeId.ToString()));
        }
    }
}
