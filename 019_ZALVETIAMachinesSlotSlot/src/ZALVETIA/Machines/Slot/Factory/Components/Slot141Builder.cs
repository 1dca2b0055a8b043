/*
 * Assembles a multi-engine slot whose parts meet through shared instances held in fields. The
 * shared data storage's wild reels table goes to the slot params, reel engine and wheel of
 * fortune; its active engines go to the state machine, and the whole storage goes to the free
 * spins slot switcher. The touch area, engine helper and jackpot helper are each added or read in
 * one step and handed to a later component. The config read in BuildCustomGameConfig is passed to
 * the jackpot panel, so it must be read before BuildAdditionalComponents. Responses come from the
 * 119 provider factory and bets from a static-lines bet manager.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot119;
using ZALVETIA.Machines.Slot.Slot.Slot141;
using ZALVETIA.Machines.Slot.Slot.Slot141.Denomination;
using ZALVETIA.Machines.Slot.Slot.Slot141.Engine;
using ZALVETIA.Machines.Slot.Slot.Slot141.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot164;
using ZALVETIA.Machines.Slot.Slot.Slot164.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot164.Scatter;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Evtero;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 141 (in the form of 164's and 193's builders, which load its config):
    /// the regular engine and the free spins' slots that its double wheel of fortune opens (164's, on one shared data
    /// storage), with its jackpot panel over every engine, the engine helper that maps the answer's reels to the engines,
    /// and its jackpot's tooltip; its scatter's stop is the multi-engine slots' (164's reads the older scenes' sounds, and
    /// its tooltip the newer scenes' button).
    /// </summary>
    public class Slot141Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Null until BuildCustomGameConfig runs.
        /// </summary>
        private Slot141Config _slotConfig;

        /// <summary>
        /// One storage for every consumer; a second instance would split the wild reels table and
        /// active engines between components.
        /// </summary>
        private readonly Slot164SharedDataStorage _sharedDataStorage = new Slot164SharedDataStorage();

        private readonly Slot141EngineHelper _engineHelper = new Slot141EngineHelper();

        /// <summary>
        /// Created with the builder, so the same instance is added in BuildReelsTouchAreaComponent
        /// and given to the tooltip.
        /// </summary>
        private readonly ReelsTouchAreaComponent _touchArea = new ReelsTouchAreaComponent();

        /// <summary>
        /// Supplies the jackpot icon ids for the landing animations and is handed to the jackpot
        /// panel.
        /// </summary>
        private readonly Slot141JackpotPanelHelper _jackpotHelper = new Slot141JackpotPanelHelper();

        /// <summary>
        /// This and the bonus game step are left empty without base calls, so neither a wild
        /// activator nor a bonus game component is added.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildBonusGameComponent()
        {
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(() => new Slot164SlotParams(_sharedDataStorage.WildReelsTable));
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
            // Only the storage's active engines go to the state machine; the slot switcher later
            // gets the whole storage.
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

        public override void BuildReelsTouchAreaComponent()
        {
            _components.Add(_touchArea);
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            return new Game119NetAPIProviderFactory();
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return PostConstructionFactory.Create(() => new StaticLinesBetManager(gameSubTypeId, gameSession, EventAggregator), startGame);
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();

            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new Slot164FreeSpinsSlotSwitcherComponent(_sharedDataStorage));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new AlternativeFreeSpinsBgSoundComponent("reels_spin_0"));
            _components.Add(new Slot164WelcomeSoundComponent());
            // The result of WithIds is cast back to the concrete bonus type the component takes;
            // the same id 1 appears in the draw order and landing lists.
            _components.Add(new Slot164WheelOfFortuneComponent((Slot164WheelOfFortuneBonus)new Slot164WheelOfFortuneBonus(EventAggregator).WithIds(new List<int> { 1 }),
                _sharedDataStorage.WildReelsTable));
            _components.Add(new MultiEngineIconsDrawOrderComponent(new List<int> { 1 }));
            // Added as a component and also passed to the jackpot panel on the next line, which
            // receives the same instance.
            _components.Add(_engineHelper);
            _components.Add(new Slot141MultiEngineJackpotPanelComponent(_slotConfig, _jackpotHelper, _engineHelper));
            _components.Add(new Slot141TooltipComponent(_touchArea));
        }

        protected override void BuildLandingAnimators()
        {
            // Id 1 gets its landed-icon animation under the anim and anticipation names.
            _components.Add(new LandedIconComponent(new List<int> { 1 }, "anim", "anticipation"));
            // The jackpot icons' win and anticipation, which its jackpot panel plays and times.
            _components.Add(new LandedIconComponent(_jackpotHelper.JackpotIconIds, "anim", "repeated"));
            var landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<ConditionalLandingAnimator>(0, false, 1),
            };
            // The one group of the jagged array holds the single conditional animator, which is
            // also added directly on the next line.
            _components.Add(new AfterStopDelayComponent(new ILandingAnimator[][] { landingAnimators }));
            _components.AddRange(landingAnimators);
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
