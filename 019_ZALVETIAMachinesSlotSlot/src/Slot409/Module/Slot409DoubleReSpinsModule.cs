/*
 * Registers with Autofac everything the Slot409 double re-spins mode needs. Two reel grids take
 * part: GRID_0 is tied to the left slot id and GRID_1 to the right, with a third middle panel,
 * GRID_2. Load adds a sub-module, then calls helpers that register the re-spin lifecycle
 * processors, the start/stop action providers and their executors, the mode engine providers, the
 * chest-flow and sticky-icon logic, and the free-spin indicators. Load then registers the panels,
 * the counters and the icon setter. Components find one another mostly by string names kept as
 * constants on the class, so a consumer and its dependency must use the same name. Autofac builds
 * components lazily at resolve time, so registration order matters only where two registrations
 * give the same service.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.IconsSetter;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Shared.Slot.SlotMode;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot409.Action.DoubleReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpins.Processors;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.DoubleRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Panel;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.GiantReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot409.Sound;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    /// <summary>
    /// Autofac module; registering it with a container builder runs Load once against that builder.
    /// </summary>
    public class Slot409DoubleReSpinsModule : Autofac.Module
    {
        /// <summary>
        /// Shared name for the icon setter, the plain chest-flow processor and its sticky-icons
        /// provider, the engines provider built from DoubleRespinSlotMode, and the indicator
        /// facade. Each is keyed under a different service type, so they do not collide.
        /// </summary>
        public const string DoubleReSpins = "DoubleReSpins";
        /// <summary>
        /// Name of the chest-flow processor and sticky-icons provider variants that also use the
        /// giant sticky controller.
        /// </summary>
        public const string DoubleReSpinsFromFs = "DoubleReSpinsFromFs";
        /// <summary>
        /// Name of the conditional chest-flow processor, which holds both variants; the begin and
        /// main re-spin processors receive this one rather than either variant.
        /// </summary>
        public const string ConditionalDoubleReSpinsFromFs = "ConditionalDoubleReSpinsFromFs";

        /// <summary>
        /// These four names key the per-side start and stop action providers. The two stop names
        /// also key the left and right free-spin indicator configs and controllers, under other
        /// service types.
        /// </summary>
        public const string DoubleReSpinsSlotStartRight = "DoubleReSpinsSlotStartRight";
        public const string DoubleReSpinsSlotStartLeft = "DoubleReSpinsSlotStartLeft";
        public const string DoubleReSpinsSlotStopRight = "DoubleReSpinsSlotStopRight";
        public const string DoubleReSpinsSlotStopLeft = "DoubleReSpinsSlotStopLeft";
        /// <summary>
        /// Names of the two MultipleSlotActionExecutionController instances: StartAction goes to
        /// the pre-processor and StopAction to the main re-spins processor.
        /// </summary>
        public const string StartAction = "StartAction";
        public const string StopAction = "StopAction";

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            
            // Adds the sticky logic sub-module's registrations to this same builder before the
            // helpers below run.
            builder.RegisterModule<Slot409StickyDoubleRsLogicModule>();
            RegisterDoubleReSpinsProcessors(builder);
            RegisterActionProviders(builder);
            RegisterReelProviders(builder);
            RegisterRsLogic(builder);
            RegisterFsCounters(builder);

            // The setter is reachable as itself and, under DoubleReSpins, as both setter
            // abstractions; being per scope, all three give one shared object within a scope.
            // TypedParameter.From(0) fills its int constructor parameter with 0. The named
            // parameter pins its engines provider to the one built from DoubleRespinSlotMode, not
            // a per-grid one.
            builder.RegisterType<Slot409DoubleRsIconsSetter>()
                .AsSelf()
                .Named<SlotReSpinsIconSetterBase>(DoubleReSpins)
                .Named<ISlotReSpinsIconSetter>(DoubleReSpins)
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotModeEnginesProvider>(DoubleReSpins))
                .InstancePerLifetimeScope();
            
            // Panels are keyed by grid name, and GRID_1 is the right panel. GRID_0 and GRID_1 both
            // get the Black and Brown chest types, while the middle GRID_2 panel gets only White.
            builder.Register(c =>
                    new Slot409ReSpinsPanel("GRID_1", "respin_panel_right", c.Resolve<ISlotSceneProvider>(), Slot409ChestType.Black, Slot409ChestType.Brown))
                .Named<Slot409ReSpinsPanel>("GRID_1")
                .InstancePerLifetimeScope();
            builder.Register(c =>
                    new Slot409ReSpinsPanel("GRID_0", "respin_panel_left",  c.Resolve<ISlotSceneProvider>(), Slot409ChestType.Black, Slot409ChestType.Brown))
                .Named<Slot409ReSpinsPanel>("GRID_0")
                .InstancePerLifetimeScope();
            builder.Register(c =>
                    new Slot409ReSpinsPanel("GRID_2", "respin_panel_middle",  c.Resolve<ISlotSceneProvider>(), Slot409ChestType.White))
                .Named<Slot409ReSpinsPanel>("GRID_2")
                .InstancePerLifetimeScope();
            // The aggregation controller receives the panels in GRID_0, GRID_1, GRID_2 order.
            // Since panels are per scope, it holds the same instances as anything else resolving
            // them by name in that scope.
            builder.Register(c =>
                new Slot409ReSpinsPanelAggregationController(
                    c.ResolveNamed<Slot409ReSpinsPanel>("GRID_0"),
                    c.ResolveNamed<Slot409ReSpinsPanel>("GRID_1"),
                    c.ResolveNamed<Slot409ReSpinsPanel>("GRID_2"))
                ).InstancePerLifetimeScope();
            builder.RegisterType<Slot409DoubleRsPanelController>().InstancePerLifetimeScope();
            
            // Only GRID_0 and GRID_1 get re-spin counters, so the counter aggregation and the
            // counter controller deal with two grids, not three.
            builder
                .Register(c =>
                    new Slot409ReSpinsCounter("GRID_0", "rs_counter_left", c.Resolve<ISlotSceneProvider>()))
                .Named<Slot409ReSpinsCounter>("GRID_0")
                .InstancePerLifetimeScope();
            builder
                .Register(c =>
                    new Slot409ReSpinsCounter("GRID_1", "rs_counter_right", c.Resolve<ISlotSceneProvider>()))
                .Named<Slot409ReSpinsCounter>("GRID_1")
                .InstancePerLifetimeScope();
            builder
                .Register(c =>
                    new Slot409ReSpinsCounterAggregationController(
                        c.ResolveNamed<Slot409ReSpinsCounter>("GRID_0"), 
                        c.ResolveNamed<Slot409ReSpinsCounter>("GRID_1")))
                .InstancePerLifetimeScope();
            // Built explicitly so the grid names GRID_0 and GRID_1 can be passed as an array;
            // these are the same names the two counters above are keyed under.
            builder
                .Register(c =>
                    new Slot409DoubleReSpinsCounterController(c.Resolve<Slot409DoubleRsCounterProvider>(),
                        c.Resolve<Slot409ReSpinsCounterAggregationController>(),
                        new[] { "GRID_0", "GRID_1" }))
                .InstancePerLifetimeScope();
            // With PreserveExistingDefaults this type-based registration does not replace the
            // lambda one as the default. Resolving the controller therefore still gives the
            // instance built with the two grid names; this one shows up only when all
            // registrations of the type are enumerated.
            builder.RegisterType<Slot409DoubleReSpinsCounterController>()
                .InstancePerLifetimeScope()
                .PreserveExistingDefaults();
            // One counter provider per scope, so the counter controller and the retrigger
            // controller share the same instance.
            builder
                .RegisterType<Slot409DoubleRsCounterProvider>()
                .InstancePerLifetimeScope();
        }
        
        private void RegisterRsLogic(ContainerBuilder builder)
        {
            // TypedParameter.From(2000) fills the internal processor's int constructor parameter.
            // The named parameters select the DoubleReSpins indicator facade and the sticky and
            // giant sticky controllers. nameof yields the bare member name, such as
            // "StickyDoubleReSpins".
            builder
                .RegisterType<Slot409DoubleRsInternalProcessor>()
                .InstancePerLifetimeScope()
                .WithParameter(TypedParameter.From(2000))
                .WithParameter(ResolvedParameter.ForNamed<ICustomFreeSpinsIndicatorControllerFacade>(DoubleReSpins))
                .WithParameter(ResolvedParameter.ForNamed<ISlot409StickyIconsController>(nameof(StickyIconType.StickyDoubleReSpins)))
                .WithParameter(ResolvedParameter.ForNamed<Slot409GiantStickyIconsController>(nameof(StickyIconType.GiantStickyDoubleRs)));
            // Plain chest-flow variant, keyed DoubleReSpins: it gets the DoubleReSpins
            // sticky-icons provider and the post-processor named RegularReSpins.
            builder
                .RegisterType<Slot409DoubleRsChestFlowProcessor>()
                .Named<ISlot409RsChestFlowProcessor>(DoubleReSpins)
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<ISlot409StickyIconsProvider>(DoubleReSpins))
                .WithParameter(ResolvedParameter.ForNamed<ISlot409ChestFlowPostProcessor>("RegularReSpins"));
            // Sticky-icons provider for the plain variant, given the sticky controller named
            // StickyDoubleReSpins.
            builder
                .RegisterType<Slot409RsStickyIconsProvider>()
                .Named<ISlot409StickyIconsProvider>(DoubleReSpins)
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(nameof(StickyIconType.StickyDoubleReSpins)));
            // Same processor type as the plain variant, keyed DoubleReSpinsFromFs; only its
            // sticky-icons provider differs. Its WithParameter calls come in a different order,
            // but Autofac matches them by parameter type, so order has no effect.
            builder.RegisterType<Slot409DoubleRsChestFlowProcessor>()
                .Named<ISlot409RsChestFlowProcessor>(DoubleReSpinsFromFs)
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<ISlot409ChestFlowPostProcessor>("RegularReSpins"))
                .WithParameter(ResolvedParameter.ForNamed<ISlot409StickyIconsProvider>(DoubleReSpinsFromFs));
            // Wraps the plain DoubleReSpins provider and adds the giant and regular sticky
            // controllers, the query builder and the name convention. The literal
            // "GiantStickyDoubleRs" equals nameof(StickyIconType.GiantStickyDoubleRs), but
            // renaming the enum member would change only the nameof form. With no lifetime set,
            // Autofac builds a new one per resolve, though its inner provider is per scope.
            builder
                .Register(c =>
                    new Slot409RsFromFsStickyIconsProvider(
                        c.ResolveNamed<ISlot409StickyIconsProvider>(DoubleReSpins),
                        c.ResolveNamed<IStickyIconController>("GiantStickyDoubleRs"),
                        c.ResolveNamed<IStickyIconController>(nameof(StickyIconType.StickyDoubleReSpins)),
                        c.Resolve<Slot409StickyQueryBuilder>(),
                        c.Resolve<Slot409StickyIconsNameConvention>())
                    )
                .Named<ISlot409StickyIconsProvider>(DoubleReSpinsFromFs); 
            // The conditional processor gets the condition provider and both variants. With no
            // lifetime set, each resolve makes a new wrapper, while the two inner processors stay
            // shared per scope.
            builder
                .Register(c =>
                    new Slot409ConditionalRsChestFlowProcessor(
                        c.Resolve<IConditionProvider>(),
                        c.ResolveNamed<ISlot409RsChestFlowProcessor>(DoubleReSpins),
                        c.ResolveNamed<ISlot409RsChestFlowProcessor>(DoubleReSpinsFromFs)))
                .Named<ISlot409RsChestFlowProcessor>(ConditionalDoubleReSpinsFromFs);
            
            // The retrigger controller is registered twice. The lambda registration comes last and
            // has no PreserveExistingDefaults, so it becomes the default and resolving the type
            // yields the explicitly built instance.
            builder.RegisterType<Slot409DoubleRsRetriggerController>()
                .InstancePerLifetimeScope();
            // Explicit construction fixes GRID_0 and GRID_1 engine providers in that order, which
            // by-type resolution could not tell apart since both are ISlotModeEnginesProvider.
            builder.Register(c
                =>
                new Slot409DoubleRsRetriggerController(
                    c.Resolve<Slot409SoundController>(),
                    c.Resolve<Slot409DoubleRsCounterProvider>(),
                    c.Resolve<Slot409ReSpinsCounterAggregationController>(),
                    c.Resolve<Slot409ParamsConfig>(),
                    c.Resolve<IResponseProvider<Slot409MaasSpinModel>>(),
                    c.ResolveNamed<ISlotModeEnginesProvider>("GRID_0"),
                    c.ResolveNamed<ISlotModeEnginesProvider>("GRID_1"),
                    c.Resolve<Slot409IconsConfig>()
                    )
                ).InstancePerLifetimeScope();
            
            // Per-scope UI state facade, built by Autofac from whatever its constructor asks for.
            builder
                .RegisterType<Slot409DoubleRsUiStateFacade>()
                .InstancePerLifetimeScope();
        }

        private void RegisterDoubleReSpinsProcessors(ContainerBuilder builder)
        {
            // Each lifecycle interface gets one processor, and every one gets the string "2" from
            // 2.ToString(). The begin processor also gets the int 2, and since TypedParameter
            // matches by type the two do not clash. Begin and main take the conditional chest-flow
            // processor.
            builder.RegisterType<Slot409DoubleBeginReSpinsProcessor>()
                .As<IBeginReSpinsProcessor>()
                .WithParameter(ResolvedParameter.ForNamed<ISlot409RsChestFlowProcessor>(ConditionalDoubleReSpinsFromFs))
                .WithParameter(TypedParameter.From(2))
                .WithParameter(TypedParameter.From(2.ToString()))
                .InstancePerLifetimeScope();
            // The main processor also gets the StickyDoubleReSpins sticky controller and the
            // StopAction executor, which holds both stop providers.
            builder.RegisterType<Slot409DoubleReSpinsProcessor>()
                .As<IReSpinsProcessor>()
                .WithParameter(ResolvedParameter.ForNamed<ISlot409RsChestFlowProcessor>(ConditionalDoubleReSpinsFromFs))
                .WithParameter(ResolvedParameter.ForNamed<ISlot409StickyIconsController>(nameof(StickyIconType.StickyDoubleReSpins)))
                .WithParameter(ResolvedParameter.ForNamed<IMultipleSlotActionExecutionController>(StopAction))
                .WithParameter(TypedParameter.From(2.ToString()))
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot409DoubleEndReSpinsProcessor>()
                .As<IEndReSpinsProcessor>()
                .WithParameter(TypedParameter.From(2.ToString()))
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot409DoubleRecoveryReSpinsProcessor>()
                .As<IRecoveryReSpinsProcessor>()
                .WithParameter(TypedParameter.From(2.ToString()))
                .InstancePerLifetimeScope();    
            // The pre-processor gets the StartAction executor, which holds both start providers.
            builder.RegisterType<Slot409DoubleReSpinsPreProcessor>()
                .As<IReSpinsPreProcessor>()
                .WithParameter(ResolvedParameter.ForNamed<IMultipleSlotActionExecutionController>(StartAction))
                .WithParameter(TypedParameter.From(2.ToString()))
                .InstancePerLifetimeScope();
        }

        private void RegisterActionProviders(ContainerBuilder builder)
        {
            // Start providers differ only in the slot id read from Slot409SwitcherConfig; the left
            // id goes under the left name. No lifetime is set, so each resolve makes a new
            // provider, but the per-scope start executor resolves them only when it is built.
            builder.Register(c
                => new Slot409DoubleReSpinsSlotStartActionProvider(
                    c.Resolve<Slot409SwitcherConfig>().DoubleReSpinsSlotLeftId,
                    c.Resolve<IConditionProvider>(),
                    c.Resolve<IMultiReelEngine>(),
                    c.Resolve<IMultiGameConfig>(),
                    c.Resolve<ISlotSwitcherEngineConfig>(),
                    c.Resolve<IMultiEngineReelsLinesObject>()
                ))
                .Named<ISlotActionProvider<string>>(DoubleReSpinsSlotStartLeft);
            builder.Register(c
                    => new Slot409DoubleReSpinsSlotStartActionProvider(
                        c.Resolve<Slot409SwitcherConfig>().DoubleReSpinsSlotRightId,
                        c.Resolve<IConditionProvider>(),
                        c.Resolve<IMultiReelEngine>(),
                        c.Resolve<IMultiGameConfig>(),
                        c.Resolve<ISlotSwitcherEngineConfig>(),
                        c.Resolve<IMultiEngineReelsLinesObject>()
                    ))
                .Named<ISlotActionProvider<string>>(DoubleReSpinsSlotStartRight);
            // Stop providers take the reel sound model keyed "RegularSounds" and the response
            // holder. Unlike the start providers they are per scope, so the stop executor and any
            // other consumer in the scope share them.
            builder.Register(c
                    => new Slot409DoubleReSpinsSlotStopActionProvider(
                        c.Resolve<Slot409SwitcherConfig>().DoubleReSpinsSlotLeftId,
                        c.Resolve<IConditionProvider>(),
                        c.Resolve<IMultiReelEngine>(),
                        c.ResolveKeyed<IReelSoundModel>("RegularSounds"),
                        c.Resolve<ISlotSwitcherEngineConfig>(),
                        c.Resolve<IMultiEngineResponseHolder>()
                        ))
                .Named<ISlotActionProvider<string>>(DoubleReSpinsSlotStopLeft)
                .InstancePerLifetimeScope();
            builder.Register(c
                    => new Slot409DoubleReSpinsSlotStopActionProvider(
                        c.Resolve<Slot409SwitcherConfig>().DoubleReSpinsSlotRightId,
                        c.Resolve<IConditionProvider>(),
                        c.Resolve<IMultiReelEngine>(),
                        c.ResolveKeyed<IReelSoundModel>("RegularSounds"),
                        c.Resolve<ISlotSwitcherEngineConfig>(),
                        c.Resolve<IMultiEngineResponseHolder>()
                        ))
                .Named<ISlotActionProvider<string>>(DoubleReSpinsSlotStopRight)
                .InstancePerLifetimeScope();

            // Both executors get the frame pulse and are given the right provider first, then the
            // left one.
            builder.Register(c
                => new MultipleSlotActionExecutionController(c.Resolve<IFramePulse>(),
                        c.ResolveNamed<ISlotActionProvider<string>>(DoubleReSpinsSlotStartRight),
                        c.ResolveNamed<ISlotActionProvider<string>>(DoubleReSpinsSlotStartLeft)))
                .Named<IMultipleSlotActionExecutionController>(StartAction)
                .InstancePerLifetimeScope();
            builder.Register(c
                    => new MultipleSlotActionExecutionController(c.Resolve<IFramePulse>(),
                        c.ResolveNamed<ISlotActionProvider<string>>(DoubleReSpinsSlotStopRight),
                        c.ResolveNamed<ISlotActionProvider<string>>(DoubleReSpinsSlotStopLeft)))
                .Named<IMultipleSlotActionExecutionController>(StopAction)
                .InstancePerLifetimeScope();
        }

        private void RegisterReelProviders(ContainerBuilder builder)
        {
            // GRID_0 uses the left slot id and GRID_1 the right one. Each is registered under its
            // concrete type and ISlotModeEnginesProvider with one name, so the retrigger
            // controller and the aggregation provider share one instance per scope.
            builder.Register(c
                    => new DefaultModeEnginesProvider(c.Resolve<Slot409SwitcherConfig>().DoubleReSpinsSlotLeftId, c.Resolve<ISlotSwitcherEngineConfig>(),
                        c.Resolve<IMultiReelEngine>(),
                        c.Resolve<IMultiEngineReelMapping>(),
                        c.Resolve<IResponseProvider<SpinResponse>>()))
                .Named<DefaultModeEnginesProvider>("GRID_0")
                .Named<ISlotModeEnginesProvider>("GRID_0")
                .InstancePerLifetimeScope();
            builder.Register(c
                    => new DefaultModeEnginesProvider(c.Resolve<Slot409SwitcherConfig>().DoubleReSpinsSlotRightId, c.Resolve<ISlotSwitcherEngineConfig>(),
                        c.Resolve<IMultiReelEngine>(),
                        c.Resolve<IMultiEngineReelMapping>(),
                        c.Resolve<IResponseProvider<SpinResponse>>()))
                .Named<DefaultModeEnginesProvider>("GRID_1")
                .Named<ISlotModeEnginesProvider>("GRID_1")
                .InstancePerLifetimeScope();
            // This provider uses DoubleRespinSlotMode instead of a side id; the icon setter gets
            // it through its interface name.
            builder.Register(c
                    => new DefaultModeEnginesProvider(c.Resolve<Slot409SwitcherConfig>().DoubleRespinSlotMode, c.Resolve<ISlotSwitcherEngineConfig>(),
                        c.Resolve<IMultiReelEngine>(),
                        c.Resolve<IMultiEngineReelMapping>(),
                        c.Resolve<IResponseProvider<SpinResponse>>()))
                .Named<DefaultModeEnginesProvider>(DoubleReSpins)
                .Named<ISlotModeEnginesProvider>(DoubleReSpins)
                .InstancePerLifetimeScope();
            
            // The aggregation lists the RegularReSpins provider first, then GRID_1, then GRID_0:
            // right before left, the reverse of the panel order. It does not include the
            // DoubleReSpins provider.
            builder.Register(c
                => new DefaultModeEngineAggregationProvider(
                    c.ResolveNamed<DefaultModeEnginesProvider>("RegularReSpins"),
                    c.ResolveNamed<DefaultModeEnginesProvider>("GRID_1"),
                    c.ResolveNamed<DefaultModeEnginesProvider>("GRID_0")))
                .InstancePerLifetimeScope();
        }

        private void RegisterFsCounters(ContainerBuilder builder)
        {
            // Left and right configs share the ICustomFreeSpinsIndicatorConfig type, so they are
            // keyed by the stop names. Each controller below is pinned to its config by that name.
            builder.RegisterType<Slot409CustomFsIndicatorLeftConfig>()
                .Named<ICustomFreeSpinsIndicatorConfig>(DoubleReSpinsSlotStopLeft)
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot409CustomFsIndicatorRightConfig>()
                .Named<ICustomFreeSpinsIndicatorConfig>(DoubleReSpinsSlotStopRight)
                .InstancePerLifetimeScope();
            builder.RegisterType<CustomFreeSpinsIndicatorController>()
                .Named<ICustomFreeSpinsIndicatorController>(DoubleReSpinsSlotStopLeft)
                .WithParameter(ResolvedParameter.ForNamed<ICustomFreeSpinsIndicatorConfig>(DoubleReSpinsSlotStopLeft))
                .InstancePerLifetimeScope();
            builder.RegisterType<CustomFreeSpinsIndicatorController>()
                .Named<ICustomFreeSpinsIndicatorController>(DoubleReSpinsSlotStopRight)
                .WithParameter(ResolvedParameter.ForNamed<ICustomFreeSpinsIndicatorConfig>(DoubleReSpinsSlotStopRight))
                .InstancePerLifetimeScope();
            // The facade takes the left controller, then the right, and is keyed DoubleReSpins,
            // the name the internal processor asks for.
            builder.Register(c =>
            {
                return new CustomFreeSpinsIndicatorControllerFacade(c.ResolveNamed<ICustomFreeSpinsIndicatorController>(DoubleReSpinsSlotStopLeft),
                    c.ResolveNamed<ICustomFreeSpinsIndicatorController>(DoubleReSpinsSlotStopRight));
            }).Named<ICustomFreeSpinsIndicatorControllerFacade>(DoubleReSpins)
                .InstancePerLifetimeScope();
        }
    }
}
