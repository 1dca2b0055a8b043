/*
 * Builder classes, each assembling the component list for one slot game by overriding steps of a
 * shared base builder. Each override adds components to the inherited _components list, returns a
 * game-specific object such as slot parameters, a footer, a feature manager or a response provider
 * factory, or is left empty so the step adds nothing. Several builders keep a component in a field
 * during one step and hand it to a component created in another step, so the base builder's call
 * order decides whether that field is already set. Slot97Builder instead creates its shared state
 * in its constructor, and Slot95Builder reuses Slot82Builder's steps apart from two overrides.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.LongIcons;
using ZALVETIA.Machines.Slot.NoWinLineTooltips;
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.Slot.Slot66;
using ZALVETIA.Machines.Slot.Slot.Slot92;
using ZALVETIA.Machines.Slot.Slot.Slot92.Wilds;
using ZALVETIA.Machines.Slot.Slot.Slot93;
using ZALVETIA.Machines.Slot.Slot.Slot94;
using ZALVETIA.Machines.Slot.Slot.Slot96;
using ZALVETIA.Machines.Slot.Slot.Slot97;
using ZALVETIA.Machines.Slot.Slot.Slot98;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using Evtero.Tools;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components {
    public class Slot92Builder : CommonGameStateMachineBuilder {
        /// <summary>
        /// Assigned only in BuildExperienceAndEvenSendersComponents and read by
        /// BuildBonusGameComponent, so that step must run first for the bonus component to receive
        /// a non-null value.
        /// </summary>
        private AlternativeFreeSpinsBgSoundComponent _altFreeSpinsBgSoundComponent;

        // WildActivator is not built for this Game.
        protected override void BuildWildActivatorComponent() {
        }

        /// <summary>
        /// Left empty so the usual extra-win step adds nothing; the base version is called from
        /// inside BuildExperienceAndEvenSendersComponents instead, which places those components
        /// after the wild components.
        /// </summary>
        protected override void BuildExtraWinComponents() {
        }

        /// <summary>
        /// Empty because this game's action plan builder is added in
        /// BuildExperienceAndEvenSendersComponents, where it can be handed the ordinary wilds
        /// component.
        /// </summary>
        protected override void BuildActionPlanBuilderComponent() {
        }

        public override void BuildIconModelComponent() {
            // One long-icon model instance is both registered and passed to ResourceSlotComponent,
            // so both hold the same model.
            var longIconModelComponent = new LongIconModelComponent();
            _components.Add(longIconModelComponent);
            _components.Add(
                new ResourceSlotComponent(longIconModelComponent)
            );
        }

        public override IGraphicsSlotParams GetSlotParameters() {
            return new BeerFestGraphicsSlotParams();
        }

        protected override void BuildBonusGameComponent() {
            // Passing the stored field rather than a new instance ties the bonus component to the
            // sound component already in the list.
            _components.Add(
                new AdvancedStateMachineStartBonusComponent(_altFreeSpinsBgSoundComponent));
        }

        protected override void BuildExperienceAndEvenSendersComponents() {
            // Whatever the base step adds comes before every component added below.
            base.BuildExperienceAndEvenSendersComponents();

            _components.Add(new WelcomeSoundComponent());
            _components.Add(
                new BeerFestIconsDrawOrderComponent(
                    new List<int> {0, 1},
                    new List<int> {2}
                )
            );
            // Stored in the field before being added so BuildBonusGameComponent can reuse this
            // exact instance; it is built with the single sound name reels_free_spin_0.
            _altFreeSpinsBgSoundComponent =
                new AlternativeFreeSpinsBgSoundComponent(new[] {"reels_free_spin_0"});
            _components.Add(_altFreeSpinsBgSoundComponent);
            _components.Add(new BeerFestScatterGameSelectorComponent());
            _components.Add(new BeerFestRandomWildsComponent());
            _components.Add(new BeerFestCloningWildsComponent());
            _components.Add(new BeerFestStickyWildsComponent());
            // Kept in a local because the action plan builder below needs this same ordinary wilds
            // instance.
            var ordinaryWildsComponent = new BeerFestOrdinaryWildsComponent();
            _components.Add(ordinaryWildsComponent);
            _components.Add(
                new BeerFestActionPlanBuilderComponent(ordinaryWildsComponent)
            );

            // Adds the base extra-win components here, after all wild components and before the
            // random sounds, since the regular BuildExtraWinComponents step is emptied above.
            base.BuildExtraWinComponents();
            _components.Add(new RandomSlotSoundsComponent());
        }

        /// <summary>
        /// Adds exactly these two senders and does not call the base version.
        /// </summary>
        protected override void BuildEventSenders() {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new BeerFestPopupEventSenderComponent());
        }
    }

    public class Slot93Builder : CommonGameStateMachineBuilder {
        /// <summary>
        /// Set inside BuildExperienceAndEvenSendersComponents; BuildActionPlanBuilderComponent
        /// passes it on, so it is null there unless the experience step already ran.
        /// </summary>
        private Slot93FeatureComponent _slot93FeatureComponent;

        public override IGraphicsSlotParams GetSlotParameters() {
            return new Slot93SlotParams();
        }

        protected override FooterComponent BuildFooterComponent() {
            return new Slot93FreeFallFooterComponent();
        }

        public override void BuildIconModelComponent() {
            _components.Add(new Slot93IconModelComponent());
        }

        protected override void BuildGameLogicComponent() {
            // Game logic is Slot57's free-fall state machine, qualified with its namespace because
            // the using list does not import Slot57.
            _components.Add(new Slot.Slot57.FreeFallGameStateMachineComponent());
        }

        // No spin animations: its free-fall reels game plays its spins.
        protected override void BuildSpinAnimationComponents() {
        }

        protected override void BuildGameLogicComponentListener() {
            // The listener is given FooterComponent, so the footer must already be built when this
            // step runs.
            _components.Add(new Slot.Slot57.FreeFallAutoSpinGameLogicComponentListener(FooterComponent));
        }

        public override GameFeatureManager BuildFeatureManager(
            int gameSubTypeId,
            StartGameResponse startGame,
            GameSession gameSession
        ) {
            // PostConstructionFactory.Create receives a lambda plus the start-game response rather
            // than a built manager; the manager here is a static-lines bet manager given the
            // sub-type id, session and event aggregator.
            return PostConstructionFactory.Create(() => new StaticLinesBetManager(
                gameSubTypeId,
                gameSession,
                EventAggregator
            ), startGame);
        }

        protected override void BuildReelEngineComponent() {
            // The generic argument makes Slot93FreeFallReelsEngine the engine this component
            // hosts.
            _components.Add(new ReelEngineComponent<Slot93FreeFallReelsEngine>(false));
        }

        protected override void BuildActionPlanBuilderComponent() {
            _components.Add(new Slot93FreeFallActionPlanBuilderComponent(_slot93FeatureComponent));
        }

        protected override void BuildExperienceAndEvenSendersComponents() {
            // One list holding index 1 is used for both arguments of the draw-order component, so
            // both orders are the same list instance.
            var drawOrder = new List<int>(new[] {1});

            _components.Add(new DefaultIconsDrawOrderComponent(drawOrder, drawOrder));
            _components.Add(new Slot93ScatterGameSelectorComponent());
            _components.Add(new Slot93RespinRecoveryPopupComponent());
            _components.Add(new Slot93StartGameRequestorComponent());
            // This override does not call the base version, so ExperienceComponent and the event
            // senders are added explicitly here, with BuildEventSenders run last.
            _components.Add(new ExperienceComponent());
            // The assignment inside Add both stores the feature component for the action plan
            // builder and registers it.
            _components.Add(_slot93FeatureComponent = new Slot93FeatureComponent());
            BuildEventSenders();
        }

        protected override void BuildEventSenders() {
           _components.Add(new FreeFallFooterEventSender());
            _components.Add(new PopupEventSenderComponent());
        }

        public override IProviderFactory BuildResponseProviderFactory() {
            return new Slot93ResponseProviderFactory();
        }

        protected override void BuildScaleComponent() {
            // Built from two vectors: (-43, 12) and a uniform 1.08 on both components.
            _components.Add(
                new ScaleComponent(
                    new Evtero.Vector2D(-43.0f, 12.0f),
                    new Evtero.Vector2D(1.08f, 1.08f)
                )
            );
        }

        /// <summary>
        /// Left empty, so no wild activator is added for this game.
        /// </summary>
        protected override void BuildWildActivatorComponent() {
        }

        protected override void BuildSlotCenteringComponent() {
            _components.Add(new SlotCenteringComponentLayout());
        }
    }

    public class Slot94Builder : CommonGameStateMachineBuilder {
        /// <summary>
        /// Created in BuildGameLogicComponentListener; AddOrdinaryDancersComponent calls SetDancer
        /// on it, so that step must run first or the call throws on a null reference.
        /// </summary>
        private CabaretRougeAutoSpinGameLogicComponentListener _autoSpinGameLogicComponent;

        protected override void BuildWildActivatorComponent() {
        }

        public override void BuildIconModelComponent() {
            _components.Add(new SymbolIconModelComponent());
        }

        public override IGraphicsSlotParams GetSlotParameters() {
            return new CabaretRougeSlotParams();
        }

        protected override FooterComponent BuildFooterComponent() {
            return new CabaretRougeFooterComponent();
        }

        protected override void BuildActionPlanBuilderComponent() {
            _components.Add(new CabaretRougeActionPlanBuilderComponent());
        }

        protected override void BuildIconEnumeratorComponent() {
            // The icon enumerator reads the game config through a ShiftIconsConfigReelsPreparer.
            _components.Add(new GameConfigIconEnumeratorComponent(new ShiftIconsConfigReelsPreparer()));
        }

        protected override void BuildExperienceAndEvenSendersComponents() {
            base.BuildExperienceAndEvenSendersComponents();

            _components.Add(new WelcomeSoundComponent());
            _components.Add(new DefaultIconsDrawOrderComponent());
            _components.Add(new AlternativeFreeSpinsBgSoundComponent(new[] {"reels_spin_0"}));
            _components.Add(new CabaretRougeStartGameRequestorComponent());
            _components.Add(new AnticipatorIconActivatorComponent(1));
            
            // Free-spin dancers are added before the ordinary ones; both helpers are virtual, so a
            // derived builder can replace either.
            AddFreeSpinDancersComponent();
            AddOrdinaryDancersComponent();

            _components.Add(new RandomSlotSoundsComponent());
        }

        protected override void BuildExperienceComponent() {
            // Adds a respin experience component in place of the base experience step.
            _components.Add(new RespinExperienceComponent());
        }

        protected virtual void AddOrdinaryDancersComponent() {
            var ordinaryDancersComponent = new OrdinaryDancersComponent();
            _components.Add(ordinaryDancersComponent);

            // Links the new dancers component to the auto-spin listener, so the listener and the
            // list hold the same instance.
            _autoSpinGameLogicComponent.SetDancer(ordinaryDancersComponent);
        }

        protected virtual void AddFreeSpinDancersComponent() {
            _components.Add(new FreeSpinsDancersComponent());
        }

        protected override void BuildGameLogicComponentListener() {
            // Stored in the field before being added so AddOrdinaryDancersComponent can reach it.
            _autoSpinGameLogicComponent = new CabaretRougeAutoSpinGameLogicComponentListener(FooterComponent);
            _components.Add(_autoSpinGameLogicComponent);
        }

        protected override void BuildAnticipatorsActivatorComponent() {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        protected override void BuildEventSenders() {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildMegaBigWinComponents() {
            // Mega win is added before big win, and the base version is not called.
            _components.Add(new RespinMegaWinComponent());
            _components.Add(new RespinBigWinComponent());
        }

        protected override void BuildSlotCenteringComponent() {
            _components.Add(new SlotCenteringComponentLayout());
        }
    }

    /// <summary>
    /// Inherits every step from Slot82Builder and changes only the slot parameters and the scatter
    /// component.
    /// </summary>
    public class Slot95Builder : Slot82Builder {
        public override IGraphicsSlotParams GetSlotParameters() {
            // A new parameters object is built on each call, holding two wild descriptors, (2, 1)
            // and (17, 1).
            var separatedResourceSlotParams = new SeparatedResourceSlotParams {
                WildIcons = new List<IconDescr> {
                    new IconDescr(2, 1),
                    new IconDescr(17, 1)
                }
            };

            return separatedResourceSlotParams;
        }

        protected override void BuildScatterGameComponent() {
            // ScatterPayComponent gets a ScatterType built from false and 18, and receives
            // FooterComponent, so the footer must exist before this step.
            _components.Add(
                new ScatterPayComponent(new ScatterType(false, 18), FooterComponent)
            );
        }
    }

    public class Slot96Builder : CommonGameStateMachineBuilder {
        // WildActivator is not built for this Game.
        protected override void BuildWildActivatorComponent() {
        }

        public override IGraphicsSlotParams GetSlotParameters() {
            return new SweetDoublesSlotParams();
        }

        protected override FooterComponent BuildFooterComponent() {
            // The footer is the game-state-machine footer parameterized with FooterWithoutLines.
            return new FooterWithGameStateMachine<FooterWithoutLines>();
        }

        protected override void BuildActionPlanBuilderComponent() {
            _components.Add(new SweetDoublesActionPlanBuilderComponent());
        }

        public override void BuildIconModelComponent() {
            _components.Add(new SweetDoublesIconModelComponent());
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame,
            GameSession gameSession) {
            // Same PostConstructionFactory pattern as the other builders, but the manager created
            // is a MultiplierManager.
            return PostConstructionFactory.Create(() => new MultiplierManager(
                    gameSubTypeId,
                    gameSession,
                    EventAggregator
                )
                , startGame);
        }

        protected override void BuildExperienceAndEvenSendersComponents() {
            base.BuildExperienceAndEvenSendersComponents();

            _components.Add(new DefaultIconsDrawOrderComponent());
            _components.Add(new AlternativeFreeSpinsBgSoundComponent(new[] {"reels_spin_0"}));
            _components.Add(new AdditionalFreeSpinsBgComponent());
            _components.Add(new NoWinLinesTooltipComponent());
            // The only RandomSlotSoundsComponent in this file built with an argument (true).
            _components.Add(new RandomSlotSoundsComponent(true));
            _components.Add(new SweetDoublesExtraWinComponent());
        }

        protected override void BuildStartSlotAnimationComponent() {
            // Start popup named default, loaded from the slot/popups/start-slot/scene.object path.
            _components.Add(new StartSlotPopupComponent("default", "slot/popups/start-slot/scene.object"));
        }

        protected override void BuildAnticipatorsActivatorComponent() {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        protected override void BuildGameLogicComponent() {
            // Game logic is the multiplier state machine, paired with the MultiplierManager above.
            _components.Add(new MultiplierStateMachineComponent());
        }

        protected override void BuildEventSenders() {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new NoAdditionalPopupEventSenderComponent());
        }

        protected override void BuildSlotCenteringComponent() {
            _components.Add(new SlotCenteringComponentLayout());
        }
    }

    public class Slot97Builder : CommonGameStateMachineBuilder {
        private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;
        private readonly HalloweenSlotParams _params;

        public Slot97Builder() {
            // This single provider instance is shared by the footer, icon model, progress panel,
            // free-spin panel and sticky wild component, and is itself added to the list.
            _freeSpinStateProvider = new HalloweenFreeSpinStateProvider();

            // Built once here and returned by GetSlotParameters, so every caller sees the same
            // object and every step can read it regardless of call order.
            _params = new HalloweenSlotParams() {
                SlotRows = 4,

                WildIcons = new List<IconDescr> {
                    new IconDescr(2, 1),
                    new IconDescr(3, 1),
                    new IconDescr(14, 4),
                    new IconDescr(15, 1),
                    new IconDescr(16, 1),
                    new IconDescr(17, 1),
                },

                SuperSymbols = new List<Symbol> {
                    new Symbol(4, 4, 1),
                    new Symbol(14, 4, 1)
                },

                LowIcons = new List<int> {
                    8, 9, 10, 11
                },

                MagicOrbIcon = 12,
                ProgressIcon = 18,
                ProgressAdditionalIcon = 21,

                StickyWildIcon = 20
            };
        }

        protected override void BuildReelEngineComponent() {
            _components.Add(new ReelEngineComponent<HalloweenReelEngine>(false));
        }

        protected override FooterComponent BuildFooterComponent() {
            return new HalloweenFooterComponent(_freeSpinStateProvider);
        }

        public override IGraphicsSlotParams GetSlotParameters() {
            return _params;
        }

        protected override void BuildIconEnumeratorComponent() {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override void BuildWildActivatorComponent() {
        }

        protected override void BuildAnticipatorsActivatorComponent() {
            _components.Add(new HalloweenAnticipatorsActivatorComponent());
        }

        protected override void BuildActionPlanBuilderComponent() {
            _components.Add(new BaseActionPlanBuilderComponent<HalloweenActionPlanBuilder>());
        }

        public override void BuildIconModelComponent() {
            _components.Add(new HalloweenIconModelComponent(
                _params.WildIcons.Skip(2).ToList(),
                _params.SuperSymbols,
                _freeSpinStateProvider
            ));
        }

        protected override void BuildExperienceAndEvenSendersComponents() {
            base.BuildExperienceAndEvenSendersComponents();
            // The shared state provider is also registered as a component, right after the base
            // components.
            _components.Add(_freeSpinStateProvider);
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new AlternativeCustomFreeSpinsBgSoundComponent("play", "stop", "sticky_pumpkin_fs",
                "magic_orb_fs"));
            // The scatter bonus gets bonus id 1; the progress and free-spin bonuses below use ids
            // 2 and 3.
            _components.Add(new FreeSpinsOrMinigameScatterComponent(new HalloweenScatterBonus(new HalloweenScatterScene(), EventAggregator).WithBonusId(1)));
            // The panel gets a list holding ProgressIcon (18), and its view gets
            // ProgressAdditionalIcon (21); GetSlotParameters returns _params, so SceneVersion
            // comes from that same object. The component takes id 1.
            _components.Add(new HalloweenProgressPanelComponent(new HalloweenProgressPanel(
                new HalloweenProgressPanelView(EventAggregator, _params.ProgressAdditionalIcon), new List<int>
                {
                    _params.ProgressIcon
                }
            ), new HalloweenProgressBonus(EventAggregator, GetSlotParameters().SceneVersion).WithBonusId(2), _freeSpinStateProvider).WithId(1));


            // The free-spin panel gets a list with MagicOrbIcon (12) and a wild activator built
            // from the same trimmed wild list as the icon model plus the super symbols; the
            // component takes id 2.
            _components.Add(
                new HalloweenFreeSpinPanelComponent(new HalloweenFreeSpinPanel(
                        new HalloweenFreeSpinPanelView(new HalloweenFreeSpinWildActivator(
                                _params.WildIcons.Skip(2).ToList(),
                                _params.SuperSymbols
                            ),
                            EventAggregator),
                        new List<int> {_params.MagicOrbIcon}
                    ),
                    new HalloweenFreeSpinBonus(EventAggregator).WithBonusId(3), _freeSpinStateProvider)
                    .WithId(2)
            );
            // Sticky wilds use StickyWildIcon (20) and the low icons 8, 9, 10 and 11.
            _components.Add(new HalloweenStickyWildComponent(_params.StickyWildIcon, _params.LowIcons,
                _freeSpinStateProvider));
            // The draw order takes the ComplexIndex of each of the two super symbols, plus the
            // sticky wild icon.
            _components.Add(new StickyIconsDrawOrderComponent(
                _params.SuperSymbols.Select(x => x.ComplexIndex).ToList(),
                new[] {_params.StickyWildIcon}));
            _components.Add(new RandomSlotSoundsComponent());
            // Receives FooterComponent, so the footer must be built before this step.
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
        }

        protected override void BuildEventSenders() {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new HalloweenPopupEventSenderComponent());
        }
    }

    /// <summary>
    /// Derives from CommonComponentsBuilder rather than the game-state-machine builder, and reuses
    /// Slot66 parameters and the Slot66 scatter selector.
    /// </summary>
    public class Slot98Builder : CommonComponentsBuilder {
        /// <summary>
        /// Set in BuildExperienceAndEvenSendersComponents and passed to the action plan builder, so
        /// that step must run later for the builder to receive a non-null value.
        /// </summary>
        private RandomVoiceComponent _randomVoiceComponent;

        public override IGraphicsSlotParams GetSlotParameters() {
            // Returns a new Slot66Params on each call, with the super-spin footer type and the 4x3
            // scene version.
            return new Slot66Params() {
                FooterType = FooterType.FooterWithSuperSpinButton,
                SceneVersion = ContentSystem.Scenes.SceneVersion.Scene4x3,
            };
        }

        protected override void BuildScatterGameComponent() {
            _components.Add(new Slot66ScatterSelectorComponent());
        }

        public override GameFeatureManager BuildFeatureManager(
            int gameSubTypeId,
            StartGameResponse startGame,
            GameSession gameSession
        ) {
            return PostConstructionFactory.Create(() => new StaticLinesBetManager(
                gameSubTypeId,
                gameSession,
                EventAggregator
            ), startGame);
        }

        // WildActivator is not built for this Game.
        protected override void BuildWildActivatorComponent() {
        }

        protected override void BuildScaleComponent() {
            _components.Add(
                new ScaleComponent(new Evtero.Vector2D(-30, 12), new Evtero.Vector2D(1.08f, 1.08f))
            );
        }

        protected override void BuildActionPlanBuilderComponent() {
            _components.Add(new Slot98ActionPlanBuilderComponent(_randomVoiceComponent));
        }

        protected override void BuildExperienceAndEvenSendersComponents() {
            // Same single-index draw order as Slot93Builder: one list holding 1 used for both
            // arguments.
            var drawOrder = new List<int>(new[] {1});

            _components.Add(new DefaultIconsDrawOrderComponent(drawOrder, drawOrder));
            _components.Add(new SingleStackedAnimComponent<Slot98StackedAnimationComponent>());
            // The assignment inside Add stores the voice component, built with 7, for the action
            // plan builder; this override does not call the base version.
            _components.Add(_randomVoiceComponent = new RandomVoiceComponent(7));
        }

        protected override void BuildSlotCenteringComponent() {
            _components.Add(new SlotCenteringComponentLayout());
        }
    }
}
