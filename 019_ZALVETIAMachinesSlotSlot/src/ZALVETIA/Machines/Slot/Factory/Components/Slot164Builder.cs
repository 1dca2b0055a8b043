/*
 * Assembles the components for slot 164 on the multi-engine builder around one
 * Slot164SharedDataStorage created in the constructor. That storage, or its WildReelsTable and
 * ActiveEngines, is handed to the slot params, game state machine, reel engine, wheel-of-fortune,
 * slot switcher, domino and feature transition components, so they share state without any
 * build-order requirement. Bets go through a StaticLinesBetManager and responses through the
 * Game119 provider factory. A DenominationHelper feeds the domino denomination component.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.StateMachine;
using ZALVETIA.Machines.Slot.Slot.Slot119;
using ZALVETIA.Machines.Slot.Slot.Slot141;
using ZALVETIA.Machines.Slot.Slot.Slot142.LandingAnimators;
using ZALVETIA.Machines.Slot.Slot.Slot164;
using ZALVETIA.Machines.Slot.Slot.Slot164.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot164.DominoFeature;
using ZALVETIA.Machines.Slot.Slot.Slot164.Scatter;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Slot.Common.Denomination;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot164Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Protected, so subclasses can read it; filled in BuildLandingAnimators and read here only
        /// by the scatter animation step, which must therefore run after it.
        /// </summary>
        protected BaseLandingAnimationComponent[] _landingAnimators;
        
        private Slot141Config _slotConfig;
        
        private readonly IDenominationHelper _denominationHelper;

        /// <summary>
        /// Readonly and built in the constructor, so every Build method sees the same non-null
        /// instance regardless of call order.
        /// </summary>
        private readonly Slot164SharedDataStorage _sharedDataStorage;
        
        public Slot164Builder()
        {
            // Passed only to DominoDenominationComponent in BuildAdditionalComponents.
            _denominationHelper = new DenominationHelper(3);
            _sharedDataStorage = new Slot164SharedDataStorage();
        }

        protected override void BuildWildActivatorComponent()
        {
        }
        
        protected override void BuildBonusGameComponent()
        {
            _components.Add(new ProgressiveStateMachineStartBonusComponent(true));
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Reads the WildReelsTable of the shared storage when the lambda runs; the reel engine
            // and wheel-of-fortune component are given the same property.
            return PostConstructionFactory.Create<Slot164SlotParams>(() => new Slot164SlotParams(_sharedDataStorage.WildReelsTable));
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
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
            // The state machine gets the storage's ActiveEngines rather than the whole storage.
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
            return new Game119NetAPIProviderFactory();
        }
        
        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            // The bet manager is created through PostConstructionFactory with startGame as the
            // second argument and uses this builder's EventAggregator.
            return PostConstructionFactory.Create<StaticLinesBetManager, StartGameResponse>(() => new StaticLinesBetManager(gameSubTypeId, gameSession, EventAggregator), startGame);
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        protected override void BuildScaleComponent() {
            _components.Add(new ScaleComponent(new Vector2D(-35.0F, 3.0F), new Vector2D(1.1F, 1.1F)));
        }

        protected override void BuildAdditionalComponents()
        {
            // Base components come first; the slot 164 parts follow in this order, with several of
            // them sharing _sharedDataStorage.
            base.BuildAdditionalComponents();
            
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new Slot164FreeSpinsSlotSwitcherComponent(_sharedDataStorage));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new AlternativeFreeSpinsBgSoundComponent("reels_spin_0"));
            _components.Add(new Slot164WelcomeSoundComponent());
            _components.Add(GetFreeSpinSelectorComponent());
            _components.Add(new DominoFeatureComponent("domino_panel", 0, "domino_center_holder", _sharedDataStorage));
            _components.Add(new Slot164FeatureTransitionComponent(_sharedDataStorage));
            _components.Add(new MultiEngineIconsDrawOrderComponent(new List<int> {1}));
            _components.Add(new DominoDenominationComponent(_denominationHelper));
        }

        private Slot164WheelOfFortuneComponent GetFreeSpinSelectorComponent()
        {
            // The bonus is built with the id list {1} and the same WildReelsTable used by the reel
            // engine and slot params.
            return new Slot164WheelOfFortuneComponent((Slot164WheelOfFortuneBonus)new Slot164WheelOfFortuneBonus(EventAggregator).WithIds(new List<int> {1}), _sharedDataStorage.WildReelsTable);
        }

        protected override void BuildLandingAnimators()
        {
            // The same value 1 is used in the landing animator below, the draw-order list and the
            // wheel-of-fortune bonus ids.
            int[] anticipationIcons = {1};
            _components.Add(new LandedIconComponent(anticipationIcons, "anim", "anticipation"));

            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<ConditionalLandingAnimator>(0, false, 1),
            };
            // The delay component wraps the animator array itself; the same animator objects are
            // also registered by AddRange.
            _components.Add(new AfterStopDelayComponent(new [] { _landingAnimators }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot164ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            // Unlike the scatter step, the free-spin and bonus animation components here get no
            // landing animators.
            _components.Add(new Slot164FreeSpinAnimationComponent());
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Slot164BonusAnimationComponent());
        }
    }
}
