/*
 * Registers the Slot222 machine's components with Autofac on top of the multi-engine builder
 * module. The custom config for id 222 is loaded per lifetime scope and serves, through its
 * interfaces, as the source of landing icon groups, the anticipation limit, replaceable icons and
 * jackpot values. Landing icon groups from it build the landed icon component, four landing
 * animators and the footer event sender's icon list. The animator array is then shared by the
 * regular, free spins, scatter and bonus animation components.
 */
using System.Linq;
using Autofac;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222.Config;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot199.Components;
using ZALVETIA.Machines.Slot.Slot.Slot200;
using ZALVETIA.Machines.Slot.Slot.Slot213.Components;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using ZALVETIA.Machines.Slot.Slot.Slot222;
using ZALVETIA.Machines.Slot.Slot.Slot222.Components;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.BootstrapperModules
{
    public class Slot222BuilderModule : MultiEngineComponentsBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Runs the base registrations first; Autofac resolves a service to its last
            // registration, so wherever the base module registers the same service, the
            // registration below is the one resolved.
            base.Load(builder);

            builder.Register(c => PostConstructionFactory.Create(() => new Slot222SlotParams())).As<IGraphicsSlotParams>().InstancePerLifetimeScope();
            // One registration covers the config as itself and five interfaces, so within a
            // lifetime scope all six resolve to the same Slot222Config and loading runs once per
            // scope.
            builder.Register(c => c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot222Config>(222)).AsSelf()
                .As<ILandingIconsConfig>()
                .As<ISlot222AnticipationMaxIconForWinConfig>()
                .As<ISlot222ReplaceableIcons>()
                .As<ISlot222JackpotValues>()
                .As<ISlot222JackieJackpot>()
                .InstancePerLifetimeScope();

            // Flattens every landing icon group into one list without repeats: groups {Tail: [5,
            // 6], Ram: [6, 7]} give [5, 6, 7]. The three strings are passed through as given.
            builder.Register(c => new LandedIconComponent(
                    c.Resolve<ILandingIconsConfig>().LandingIcons.SelectMany(kvp => kvp.Value).Distinct().ToList(),
                    "anim", "anticipation", "transition"))
                .InstancePerLifetimeScope();

            // Each repeated Resolve of ILandingIconsConfig returns the one per-scope config. The
            // first animator gets all landing icons minus the Tail, Ram and Jackpot groups; with
            // Tail [5], Ram [6], Jackpot [7] and one more group [8, 8] it gets [8], as Except also
            // yields each id once. Indexing by LandingIconType needs those groups present in the
            // config.
            builder.Register(c => new ILandingAnimator[]//order is important
                {
                    new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
                        0, false, 1,
                        new[] {0, 1, 1, 1, 0},
                        c.Resolve<ILandingIconsConfig>().LandingIcons.SelectMany(kvp => kvp.Value).Distinct()
                            .Except(c.Resolve<ILandingIconsConfig>().LandingIcons[LandingIconType.Tail])
                            .Except(c.Resolve<ILandingIconsConfig>().LandingIcons[LandingIconType.Ram])
                            .Except(c.Resolve<ILandingIconsConfig>().LandingIcons[LandingIconType.Jackpot]).ToArray()),//scatters
                    new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
                        0, false, 3,
                        new[] {0, 1, 1, 1, 0},
                        c.Resolve<ILandingIconsConfig>().LandingIcons[LandingIconType.Tail].ToArray()),//coins
                    new ParametricLandingAnimationComponent<ParametricLandingAnimator>(
                        0, false, 3,
                        new[] {0, 0, 3, 0, 0},
                        c.Resolve<ILandingIconsConfig>().LandingIcons[LandingIconType.Jackpot].ToArray()),//jackpots
                    new BaseSingleLandingAnimationComponent<ConditionalLandingAnimator>(
                        false,
                        c.Resolve<ILandingIconsConfig>().LandingIcons[LandingIconType.Ram].ToArray())//pin
                })
                .As<ILandingAnimator[]>()
                .InstancePerLifetimeScope();

            builder.RegisterType<CompositeLandingAnimatorComponent>().InstancePerLifetimeScope();

            builder.RegisterType<StartSlotPopupComponent>().InstancePerLifetimeScope();

            builder.RegisterType<MultiEngineDefaultReelEngineComponent>().InstancePerLifetimeScope();

            builder.RegisterType<MultiEngineReelEngineComponent>().InstancePerLifetimeScope();

            // PositionalParameter binds by constructor position: the indexed Select puts
            // sceneStates at 0, state_0 at 1, state_1 at 2 and string.Empty at 3, so reordering
            // the array reorders the arguments.
            builder.RegisterType<CustomBackgroundComponent>().WithParameters(
                new[] { "sceneStates", "state_0", "state_1", string.Empty }.Select((i, index) => new PositionalParameter(index, i))).InstancePerLifetimeScope();

            builder.RegisterType<Slot200IconModelComponentWithoutRecreation>().InstancePerLifetimeScope();

            builder.RegisterType<TotalWinAnimationComponent>().InstancePerLifetimeScope();

            // The free spins' background (213's sound's name) and the random sounds its builder adds.
            builder.Register(c => new AlternativeFreeSpinsBgSoundComponent("free_spins_bg")).InstancePerLifetimeScope();
            builder.RegisterType<RandomSlotSoundsComponent>().InstancePerLifetimeScope();
            // Its spins' answers split over its engines, as a multi-engine builder's game state machine does.
            builder.RegisterType<MultiEngineGameStateMachineComponent>().As<SlotCommon.GameStateMachine.NewGameStateMachineComponent>().InstancePerLifetimeScope();

            builder.RegisterType<Slot.Slot203.Slot203JackpotTooltipComponent>().InstancePerLifetimeScope();

            builder.RegisterType<FooterWithTotalWinComponent>().As<Footer.FooterComponent>().InstancePerLifetimeScope();

            builder.RegisterType<Slot213IconEnumeratorComponent>().As<IconEnumeratorComponent>().InstancePerLifetimeScope();

            builder.RegisterType<SlotCenteringComponentLayout>().As<SlotCenteringComponent>().InstancePerLifetimeScope();

            // A second registration of MultiEngineReelEngineComponent, as ReelEngineComponentBase;
            // each registration keeps its own per-scope instance, so the base type and the
            // concrete type resolve to two objects.
            builder.RegisterType<MultiEngineReelEngineComponent>().As<ReelEngineComponentBase>().InstancePerLifetimeScope();

            // No lifetime is set, so under Autofac's default each resolve of
            // DefaultIconModelComponent gets a new instance, apart from the per-scope one
            // registered as itself above.
            builder.RegisterType<Slot200IconModelComponentWithoutRecreation>().As<DefaultIconModelComponent>();


            // TypedParameter matches by type, supplying 0 to the constructor's int parameter.
            builder.RegisterType<Slot199ReelsTouchAreaComponent>().As<ReelsTouchAreaComponent>().WithParameter(
                new TypedParameter(typeof(int), 0)).InstancePerLifetimeScope();



            // This component and the wheel feature controller below read the same per-scope config
            // through different interfaces.
            builder.Register(c => new Slot222SwapIconsComponent(c.Resolve<ILandingIconsConfig>(), c.Resolve<ISlot222ReplaceableIcons>()))
                .InstancePerLifetimeScope();

            builder.Register(c => new Slot222WheelFeatureAnimationController(
                    c.Resolve<ILandingIconsConfig>(),
                    c.Resolve<ISlot222JackpotValues>().JackpotValueDictionary,
                    c.Resolve<ISlot222JackieJackpot>().JackieJackpotId))
                .InstancePerLifetimeScope();

            // The providers and name conventions are created with new rather than resolved, so
            // registering other implementations of them does not reach this component.
            builder.Register(c => new Slot213RocksParticleComponent(new Slot222ParticleAnimationProvider(), new ParticleNameConvention(),
                    new Slot222HolderNameConvention(), 0))
                .InstancePerLifetimeScope();

            // Concat keeps repeats and order, unlike the Distinct lists above: Puck [1], Puck2 [1,
            // 2] and Puck3 [3] give [1, 1, 2, 3].
            builder.Register(
                    c => new Slot222FooterEventSenderComponent(
                        c.Resolve<ILandingIconsConfig>().LandingIcons[LandingIconType.Puck]
                            .Concat(c.Resolve<ILandingIconsConfig>().LandingIcons[LandingIconType.Puck2])
                            .Concat(c.Resolve<ILandingIconsConfig>().LandingIcons[LandingIconType.Puck3])
                            .ToList()))
                .As<FooterEventSenderComponent>()
                .InstancePerLifetimeScope();

            // This and the three registrations below resolve the per-scope ILandingAnimator[] and
            // the config's AnticipationMaxIconForWin, so within a scope all four animation
            // components share one animator array and its animator instances.
            builder.Register(c => new Slot222RegularSpinAnimationComponent(c.Resolve<ILandingAnimator[]>(), c.Resolve<ISlot222AnticipationMaxIconForWinConfig>().AnticipationMaxIconForWin))
                .As<RegularSpinAnimationComponent>().InstancePerLifetimeScope();

            builder.Register(c => new Slot222FreeSpinsAnimationComponent(c.Resolve<ILandingAnimator[]>(), c.Resolve<ISlot222AnticipationMaxIconForWinConfig>().AnticipationMaxIconForWin))
                .As<FreeSpinAnimationComponent>().InstancePerLifetimeScope();

            builder.Register(c => new Slot222ScatterAnimationComponent(c.Resolve<ILandingAnimator[]>(), c.Resolve<ISlot222AnticipationMaxIconForWinConfig>().AnticipationMaxIconForWin))
                .As<ScatterAnimationComponent>().InstancePerLifetimeScope();


            builder.Register(c => new Slot222MultiEngineBonusAnimationComponent(c.Resolve<ILandingAnimator[]>(), c.Resolve<ISlot222AnticipationMaxIconForWinConfig>().AnticipationMaxIconForWin))
                .As<BonusAnimationComponent>().InstancePerLifetimeScope();
        }
    }
}
