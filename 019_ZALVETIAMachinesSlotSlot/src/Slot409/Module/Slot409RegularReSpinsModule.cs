/*
 * Wires the Autofac container for the Slot409 regular re-spins feature: popups, counters, the
 * chest panel, the begin-respins worker, the mode engine provider, the re-spin processors, the
 * chest flow and sticky icon providers, and the start/stop action providers. Several types are
 * registered more than once or under more than one service, so string names tie each consumer to
 * the exact registration it needs. Load registers the shared pieces and then calls four helpers.
 * Registrations without a lifetime call build a new instance per resolve, while
 * InstancePerLifetimeScope ones are shared inside a scope.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Structure.SingleStructure;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Structure.SingleStructureWithModes;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.IconsSetter;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.Info;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotMode;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot356.Actions.ReSpins.Regular;
using ZALVETIA.Machines.Slot.Slot.Slot409.Action.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Mystery;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Panel;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins.Processors;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.GiantReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Worker;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
  public class Slot409RegularReSpinsModule : Autofac.Module
  {
    /// <summary>
    /// Registration names used as keys below; RegularReSpins keys the panel, engines provider, icon
    /// setter, chest flow processor, sticky provider and post-processor, so renaming a value
    /// changes which registration each ForNamed or ResolveNamed finds.
    /// </summary>
    public const string RegularStopActionProvider = "RegularStopActionProvider";
    public const string RegularReSpins = "RegularReSpins";
    public const string RegularReSpinsFromFs = "RegularReSpinsFromFs";
    /// <summary>
    /// Keys the chest flow processor built from a condition provider plus the RegularReSpins and
    /// RegularReSpinsFromFs processors.
    /// </summary>
    public const string ConditionalRegularReSpinsFromFs =
      "ConditionalRegularReSpinsFromFs";
    public const string StartReSpin = "StartReSpin";
    public const string StopReSpin = "StopReSpin";

    protected override void Load(ContainerBuilder builder)
    {
      base.Load(builder);
      // The nested modules register the re-spin popup infrastructure; both start and end popups
      // are given PopupClosingStructureType.NotUsed.
      builder.RegisterModule<ReSpinPopupsCommonModule>();
      builder.RegisterModule(new SingleStructureReSpinsStartPopupWithModesModule(PopupClosingStructureType.NotUsed));
      builder.RegisterModule(new SingleStructureReSpinsEndPopupModule(PopupClosingStructureType.NotUsed));
      builder.RegisterModule<ReSpinsInfoPopupModule>();
      // Named "Regular" counter built explicitly with "Regular" and "rs_counter"; it is shared
      // within a lifetime scope.
      builder.Register(c => new Slot409ReSpinsCounter("Regular", "rs_counter", c.Resolve<ISlotSceneProvider>()))
        .Named<Slot409ReSpinsCounter>("Regular")
        .InstancePerLifetimeScope();
      // Unnamed default counter; an Autofac TypedParameter of type string is offered to every
      // string parameter of the chosen constructor, so with the constructor used above both
      // strings would receive "rs_counter".
      builder.RegisterType<Slot409ReSpinsCounter>().WithParameter(new TypedParameter(typeof(string), "rs_counter"))
        .InstancePerLifetimeScope();

      // The panel is limited to the Black and Brown chest types and is only reachable by the
      // RegularReSpins name.
      builder.Register(c => new Slot409ReSpinsPanel("regular", "respin_panel", c.Resolve<ISlotSceneProvider>(),
              new[] { Slot409ChestType.Black, Slot409ChestType.Brown }))
        .Named<Slot409ReSpinsPanel>(RegularReSpins)
        .InstancePerLifetimeScope();

      // The controller receives the named panel, since no unnamed Slot409ReSpinsPanel is
      // registered here.
      builder.RegisterType<Slot409ReSpinsPanelController>()
        .WithParameter(ResolvedParameter.ForNamed<Slot409ReSpinsPanel>(RegularReSpins))
        .InstancePerLifetimeScope();

      // The state machine controller is paired with the worker named "BeginRespins" and gets the
      // same string as its string argument.
      builder.RegisterType<WorkerStateMachineController>()
        .WithParameter(ResolvedParameter.ForNamed<IWorker>("BeginRespins"))
        .WithParameter(new TypedParameter(typeof(string), "BeginRespins"))
        .As<IStateMachineStateController>()
        .InstancePerLifetimeScope();

      // No lifetime is set, so each resolve creates a new worker; it is given the action provider
      // named "RegularWinLinesActionProvider".
      builder.RegisterType<Slot409BeginReSpinsWorker>()
        .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>("RegularWinLinesActionProvider"))
        .Named<IWorker>("BeginRespins");

      builder.RegisterType<Slot409MysteryIconsReplacementController>().InstancePerLifetimeScope();

      // Built by a lambda so the first argument can be taken from
      // Slot409SwitcherConfig.RespinSlotMode rather than resolved by type.
      builder.Register(c => new DefaultModeEnginesProvider(
          c.Resolve<Slot409SwitcherConfig>().RespinSlotMode,
          c.Resolve<ISlotSwitcherEngineConfig>(),
          c.Resolve<IMultiReelEngine>(),
          c.Resolve<IMultiEngineReelMapping>(),
          c.Resolve<IResponseProvider<SpinResponse>>()
        ))
        .Named<DefaultModeEnginesProvider>(RegularReSpins)
        .Named<ISlotModeEnginesProvider>(RegularReSpins)
        .InstancePerLifetimeScope();

      // Uses the RegularReSpins engines provider, the same instance the icon setter below
      // receives.
      builder.RegisterType<Slot409RegularRsRetriggerController>()
        .WithParameter(
          ResolvedParameter.ForNamed<ISlotModeEnginesProvider>(RegularReSpins))
        .InstancePerLifetimeScope();

      // AsSelf plus two named services share one per-scope instance; the int constructor argument
      // is fixed to 0.
      builder.RegisterType<Slot409RegularRsIconSetter>()
        .AsSelf()
        .WithParameter(new TypedParameter(typeof(int), 0))
        .Named<SlotReSpinsIconSetterBase>(RegularReSpins)
        .Named<ISlotReSpinsIconSetter>(RegularReSpins)
        .WithParameter(ResolvedParameter.ForNamed<ISlotModeEnginesProvider>(RegularReSpins))
        .InstancePerLifetimeScope();


      // The keys these helpers register are looked up only when a component is resolved, so the
      // call order need not follow dependency order.
      RegisterRegularReSpins(builder);
      RegisterStickyLogic(builder);
      RegisterActionProviders(builder);
      RegisterRsLogic(builder);
    }

    private void RegisterRegularReSpins(ContainerBuilder builder)
    {
      // Each processor here gets the string "0" for its string parameters; the begin processor
      // also takes the conditional chest flow processor.
      builder.RegisterType<Slot409RegularBeginReSpinsProcessor>()
        .As<IBeginReSpinsProcessor>()
        .WithParameter(ResolvedParameter.ForNamed<ISlot409RsChestFlowProcessor>(
          ConditionalRegularReSpinsFromFs))
        .WithParameter(new TypedParameter(typeof(string), 0.ToString()))
        .InstancePerLifetimeScope();

      // Combines the sticky controller named "StickyRegularReSpins", the StopReSpin action
      // provider and the conditional chest flow processor.
      builder.RegisterType<Slot409RegularReSpinsProcessor>()
        .As<IReSpinsProcessor>()
        .WithParameter(
          ResolvedParameter.ForNamed<ISlot409StickyIconsController>("StickyRegularReSpins"))
        .WithParameter(
          ResolvedParameter.ForNamed<ISlotActionProvider>(StopReSpin))
        .WithParameter(
          ResolvedParameter.ForNamed<ISlot409RsChestFlowProcessor>(ConditionalRegularReSpinsFromFs))
        .WithParameter(new TypedParameter(typeof(string), 0.ToString()))
        .InstancePerLifetimeScope();

      builder.RegisterType<Slot409RegularEndReSpinsProcessor>()
        .As<IEndReSpinsProcessor>()
        .WithParameter(new TypedParameter(typeof(string), 0.ToString()))
        .InstancePerLifetimeScope();

      builder.RegisterType<Slot409RegularRecoveryReSpinsProcessor>()
        .As<IRecoveryReSpinsProcessor>()
        .WithParameter(new TypedParameter(typeof(string), 0.ToString()))
        .InstancePerLifetimeScope();

      // The pre-processor takes the StartReSpin action provider registered in
      // RegisterActionProviders.
      builder.RegisterType<Slot409RegularReSpinsPreProcessor>()
        .As<IReSpinsPreProcessor>()
        .WithParameter(
          ResolvedParameter.ForNamed<ISlotActionProvider>(StartReSpin))
        .WithParameter(new TypedParameter(typeof(string), 0.ToString()))
        .InstancePerLifetimeScope();
    }

    private void RegisterRsLogic(ContainerBuilder builder)
    {
      // Registered as itself only and with no lifetime, so each consumer gets a new instance with
      // the int argument 2000 and both sticky controllers.
      builder.RegisterType<Slot409RegularRsInternalProcessor>()
        .WithParameter(new TypedParameter(typeof(int), 2000))
        .WithParameter(ResolvedParameter.ForNamed<ISlot409StickyIconsController>("StickyRegularReSpins"))
        .WithParameter(ResolvedParameter.ForNamed<Slot409GiantStickyIconsController>("GiantStickyRegularRs"));

      // No lifetime is set, so each resolve builds a new wrapper, but the two inner processors are
      // per-scope and therefore shared between wrappers.
      builder.Register(c => new Slot409ConditionalRsChestFlowProcessor(
          c.Resolve<IConditionProvider>(),
          c.ResolveNamed<ISlot409RsChestFlowProcessor>(RegularReSpins),
          c.ResolveNamed<ISlot409RsChestFlowProcessor>(RegularReSpinsFromFs)))
        .Named<ISlot409RsChestFlowProcessor>(ConditionalRegularReSpinsFromFs);

      // The same type is registered twice; this instance uses the RegularReSpins sticky provider.
      builder.RegisterType<Slot409RegularRsChestFlowProcessor>()
        .WithParameter(ResolvedParameter.ForNamed<ISlot409StickyIconsProvider>(RegularReSpins))
        .WithParameter(ResolvedParameter.ForNamed<ISlot409ChestFlowPostProcessor>(RegularReSpins))
        .InstancePerLifetimeScope()
        .Named<ISlot409RsChestFlowProcessor>(RegularReSpins);

      // The second instance differs only in using the RegularReSpinsFromFs sticky provider; both
      // use the same post-processor key.
      builder.RegisterType<Slot409RegularRsChestFlowProcessor>()
        .WithParameter(ResolvedParameter.ForNamed<ISlot409StickyIconsProvider>(RegularReSpinsFromFs))
        .WithParameter(ResolvedParameter.ForNamed<ISlot409ChestFlowPostProcessor>(RegularReSpins))
        .InstancePerLifetimeScope()
        .Named<ISlot409RsChestFlowProcessor>(RegularReSpinsFromFs);

      // No lifetime is set, so each of the two chest flow processors receives its own
      // post-processor instance.
      builder.RegisterType<Slot409RegularRsChestFlowPostProcessor>()
        .Named<ISlot409ChestFlowPostProcessor>(RegularReSpins);

      builder.RegisterType<Slot409StickyIconsNameConvention>()
        .InstancePerLifetimeScope();

      builder.RegisterType<Slot409RsStickyIconsProvider>()
        .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>("StickyRegularReSpins"))
        .InstancePerLifetimeScope()
        .Named<ISlot409StickyIconsProvider>(RegularReSpins);

      // The FromFs provider wraps the RegularReSpins provider and adds the giant and regular
      // sticky controllers, the query builder and the name convention; it is rebuilt on every
      // resolve.
      builder.Register(c => new Slot409RsFromFsStickyIconsProvider(
          c.ResolveNamed<ISlot409StickyIconsProvider>(RegularReSpins),
          c.ResolveNamed<IStickyIconController>("GiantStickyRegularRs"),
          c.ResolveNamed<IStickyIconController>("StickyRegularReSpins"),
          c.Resolve<Slot409StickyQueryBuilder>(),
          c.Resolve<Slot409StickyIconsNameConvention>()))
        .Named<ISlot409StickyIconsProvider>(RegularReSpinsFromFs);

      builder.RegisterType<Slot409StickyQueryBuilder>().InstancePerLifetimeScope();
    }

    private void RegisterStickyLogic(ContainerBuilder builder)
    {
      // The nested module is registered here; the "StickyRegularReSpins" and
      // "GiantStickyRegularRs" names resolved in RegisterRsLogic are not registered anywhere else
      // in this module.
      builder.RegisterModule<Slot409StickyRegularRsLogicModule>();
    }

    private void RegisterActionProviders(ContainerBuilder builder)
    {
      // The StartReSpin key resolves to the Slot356 start action provider type.
      builder.RegisterType<Slot356StartReSpinActionProvider>()
        .Named<ISlotActionProvider>(StartReSpin)
        .InstancePerLifetimeScope();

      // ForKeyed with a string key matches a Named registration, so this takes the sound model
      // named "RegularSounds".
      builder.RegisterType<Slot409ReSpinsSlotStopActionProvider>()
        .WithParameter(ResolvedParameter.ForKeyed<IReelSoundModel>("RegularSounds"))
        .Named<ISlotActionProvider>(StopReSpin)
        .InstancePerLifetimeScope();
    }
  }
}
