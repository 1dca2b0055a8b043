/*
 * Assembles the component list for one multi-engine slot by overriding the base builder's build
 * steps. Each step either appends components to the inherited _components list or returns a single
 * object. The constructor creates one Slot164SharedDataStorage, and every component that needs it
 * gets that same instance: the slot params, reel engine, game state machine, free-spins switcher
 * and wheel-of-fortune component share its WildReelsTable and ActiveEngines. BuildLandingAnimators
 * fills _landingAnimators, which BuildScatterAnimationComponent passes on, so the landing step has
 * to run first or the scatter component receives null.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Services;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot141;
using ZALVETIA.Machines.Slot.Slot.Slot164;
using ZALVETIA.Machines.Slot.Slot.Slot164.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot164.Scatter;
using ZALVETIA.Machines.Slot.Slot.Slot193;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SoundsComponents;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Evtero;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot193Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Null until BuildLandingAnimators assigns it; the scatter animation step reads it
        /// afterwards.
        /// </summary>
        protected BaseLandingAnimationComponent[] _landingAnimators;

        /// <summary>
        /// Assigned by BuildCustomGameConfig from the config for the requested sub-game id.
        /// </summary>
        private Slot141Config _slotConfig;

        private readonly Slot164SharedDataStorage _sharedDataStorage;

        public Slot193Builder()
        {
            // Created before any build step runs, so every component given the storage refers to
            // the same object.
            _sharedDataStorage = new Slot164SharedDataStorage();
        }

        /// <summary>
        /// Overridden empty and without a base call, so this slot gets no wild activator or bonus
        /// game component.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildBonusGameComponent()
        {
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The params are built from a lambda through PostConstructionFactory and read the same
            // wild reels table as the reel engine and the wheel component.
            return PostConstructionFactory.Create(
                    () => new Slot164SlotParams(_sharedDataStorage.WildReelsTable)
                );
        }


        public override void BuildCustomGameConfig(int subGameId)
        {
            // Loaded through the base class's generic config loader as a Slot141Config.
            _slotConfig = GetCustomGameConfig<Slot141Config>(subGameId);   
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new Slot164IconEnumeratorComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot164GameStateMachineComponent(_sharedDataStorage.ActiveEngines));
        }

        protected override void BuildSpinSoundModelsComponent()
        {
            _components.Add(new SpinSoundModelsComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new Slot164ReelEngineComponent(_sharedDataStorage.WildReelsTable));
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            // The response provider factory is taken from the Slot119 namespace.
            return new Slot.Slot119.Game119NetAPIProviderFactory();
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            // The bet manager is built from the sub-game id, the session and the inherited
            // EventAggregator, and startGame is passed to Create along with the lambda.
            return PostConstructionFactory.Create(
                        () => new StaticLinesBetManager(gameSubTypeId, gameSession, EventAggregator), startGame
                    );
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        protected override void BuildScaleComponent()
        {
            // Offset (-40, 3) with a uniform 1.1 scale on both axes.
            _components.Add(new ScaleComponent(new Vector2D(-40, 3), new Vector2D(1.1f, 1.1f)));
        }

        protected override void BuildAdditionalComponents()
        {
            // The base additions go in first, so the slot-specific components below come after
            // them in the list.
            base.BuildAdditionalComponents();

            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new Slot193FreeSpinsSlotSwitcherComponent(_sharedDataStorage));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new AlternativeFreeSpinsBgSoundComponent("reels_spin_0"));
            _components.Add(new Slot164WelcomeSoundComponent());
            _components.Add(GetFreeSpinSelectorComponent());
            // Only icon id 1 is given to the draw-order component.
            _components.Add(new MultiEngineIconsDrawOrderComponent(new List<int> {1}));
        }

        private Slot164WheelOfFortuneComponent GetFreeSpinSelectorComponent()
        {
            // WithIds limits the wheel bonus to the id list {1}.
            var bonus = new Slot164WheelOfFortuneBonus(EventAggregator).WithIds(new List<int> {1});
            return new Slot164WheelOfFortuneComponent(bonus, _sharedDataStorage.WildReelsTable);
        }

        protected override void BuildLandingAnimators()
        {
            // Only icon id 1 triggers the "anim" landing and "anticipation" animations.
            var iconIdsForLandingAnimations = new List<int> {1};

            _components.Add(new LandedIconComponent(iconIdsForLandingAnimations, "anim", "anticipation"));

            // A single conditional animator is created; its last argument is 1, the same value as
            // the icon id above.
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<ConditionalLandingAnimator>(0, false, 1),
            };

            // The animators are wrapped as one group in a jagged array for the delay component and
            // are also added to the list as components in their own right.
            _components.Add(new AfterStopDelayComponent(new ILandingAnimator[][] { _landingAnimators }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildScatterAnimationComponent()
        {
            // Relies on _landingAnimators having been filled by BuildLandingAnimators.
            _components.Add(new Slot164ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot164FreeSpinAnimationComponent());
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Slot164BonusAnimationComponent());
        }
    }
}
