/*
 * Assembles the component list for another multi-engine slot by overriding the base builder's
 * hooks, with a dance board whose features go to separate feature handler components. Some objects
 * are made at field initialization and shared. The jackpot data provider is registered itself and
 * passed to the jackpot and the dance board. The multiplier handler also goes to the free spins
 * animation, and the bonus component to the bonus feature handler. BuildCustomGameConfig must run
 * before BuildAdditionalComponents, which passes _slotConfig to the dance board, and
 * BuildLandingAnimators must run before the spin and scatter hooks that read _landingAnimators.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.JackpotTooltip;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.MultiEngine.StateMachine;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot;
using ZALVETIA.Machines.Slot.Slot.Slot190;
using ZALVETIA.Machines.Slot.Slot.Slot190.RespinCounter;
using ZALVETIA.Machines.Slot.Slot.Slot137;
using ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature;
using ZALVETIA.Machines.Slot.Slot.Slot212;
using ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard.DanceBoardFeatures;
using ZALVETIA.Machines.Slot.Slot.Slot212.Progressive;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot212Builder : MultiEngineComponentsBuilder
    {
        readonly Slot212JackpotDataProvider _jackpotDataProvider = new Slot212JackpotDataProvider();

        readonly Slot212MultiplierFeatureHandlerComponent _multiplierComponent = new Slot212MultiplierFeatureHandlerComponent(Slot212Constants.DanceBoardMultiplierFeatureIds);
        readonly StartBonusComponent _bonusComponent = new Slot212StartBonusComponent(true);
        /// <summary>
        /// Built with the string "SPECIAL_ICONS_WIN" and false. In this builder it is used only by
        /// the slot params made in GetSlotParameters.
        /// </summary>
        readonly IActivityEngineDetector _respinFeatureDetector = new FeatureActivityEngineDetector("SPECIAL_ICONS_WIN", false);

        /// <summary>
        /// Null until BuildCustomGameConfig sets it.
        /// </summary>
        Slot212Config _slotConfig;
        BaseLandingAnimationComponent[] _landingAnimators;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(() => new Slot212SlotParams(_respinFeatureDetector));
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            // Loads the typed config for the given sub game, which BuildAdditionalComponents reads
            // later.
            _slotConfig = GetCustomGameConfig<Slot212Config>(subGameId);
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot212FooterComponent();
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new ConditionalStartSlotPopupComponent());
        }

        protected override void BuildBonusGameComponent()
        {
            // Adds the field instance, so the bonus game feature handler added later wraps this
            // same component.
            _components.Add(_bonusComponent);
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new RespinFooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            // Keeps whatever the base reel engine step adds, then appends a default reel engine
            // constructed with 0.
            base.BuildReelEngineComponent();
            _components.Add(new MultiEngineDefaultReelEngineComponent(0));

        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        public override void BuildReelsTouchAreaComponent()
        {
            _components.Add(new AnimEngineReelsTouchAreaComponent(0));
        }

        public override IProviderRegistrar BuildProviderRegistrar()
        {
            return new Slot212ProviderRegistrar(new Slot212ScatterCondition());
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            return new ProviderFactory();
        }

        protected override void BuildLandingAnimators()
        {
            // The special icons are the keys of both cube mappings joined into one array. For
            // example, keys {a, b} and {c} give [a, b, c], and a key present in both maps appears
            // twice.
            var specialIcons = Slot212Constants.RedCubeIconsMapping.Keys.Concat(Slot212Constants.BlueCubeIconsMapping.Keys).ToArray();
            // The landed icon list adds AltIconIndex to the special icons and takes three strings,
            // with "anim" given twice.
            _components.Add(new LandedIconComponent(specialIcons.Concat(new[] { Slot212Constants.AltIconIndex }).ToArray(), "anim", "anticipation", "anim"));

            // Holds two animators: a scatter animator built with 0 for
            // Slot190Constants.ScatterIconIndex, and a single landing animator covering the
            // special icons without AltIconIndex.
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<Slot190ScatterLandingAnimator>(0, false, Slot190Constants.ScatterIconIndex),

                new BaseSingleLandingAnimationComponent<BaseLandingAnimator>(false, specialIcons)
            };

            // The array is wrapped in a one-element jagged array for the delay component, and each
            // animator is also registered on its own.
            _components.Add(new AfterStopDelayComponent(new[] { _landingAnimators }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildAdditionalComponents()
        {
            // This one request helper instance is shared with the dance board and with the wild
            // reel, re-spin and bonus game feature handlers.
            var requestHelper = new ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature.Slot197RequestHelperComponent();
            _components.Add(requestHelper);

            _components.Add(new FeatureStateListenerComponent());

            // Adds two progress panels whose views are constructed with 0 and 1, each starting
            // with an empty list and tagged through WithId with 4 and 5.
            _components.Add(new Slot212ProgressPanelComponent(new Slot212ProgressPanel(new Slot212ProgressPanelView(0), new List<int>())).WithId(4));
            _components.Add(new Slot212ProgressPanelComponent(new Slot212ProgressPanel(new Slot212ProgressPanelView(1), new List<int>())).WithId(5));

            _components.Add(new Slot212ConditionProviderComponent());

            // new int[1] is zero-filled, so the sticky icon component gets the one-element array
            // {0}.
            _components.Add(new MultiEngineStickyIconComponent(new int[1]));
            // The draw order component takes an empty list and the StickyIconsMapping values
            // copied to an array.
            _components.Add(new MultiEngineStickyIconsDrawOrderComponent(new List<int>(), Slot212Constants.StickyIconsMapping.Values.ToArray()));

            _components.Add(new TotalWinAnimationComponent(FooterComponent));

            // The provider is registered ahead of the jackpot and dance board components that hold
            // it.
            _components.Add(_jackpotDataProvider);
            _components.Add(new Slot212JackpotComponent(_jackpotDataProvider));

            _components.Add(new Slot212DanceBoardComponent(_slotConfig, _jackpotDataProvider, requestHelper));

            // Kept in a local because the re-spin feature handler below receives this panel.
            var respinsCounterPanel = new RespinCounterPanelComponent(new Slot190RespinCounterNameCounvention());
            _components.Add(respinsCounterPanel);

            // Each dance board feature handler gets its own id list from Slot212Constants. The
            // bonus one also takes the _bonusComponent added in BuildBonusGameComponent.
            _components.Add(new Slot212WildReelFeatureHandlerComponent(requestHelper, Slot212Constants.DanceBoardWildReelFeatureIds));
            _components.Add(new Slot212RespinFeatureHandlerComponent(requestHelper, respinsCounterPanel, Slot212Constants.DanceBoardRespinFeatureIds));
            _components.Add(_multiplierComponent);
            _components.Add(new Slot212BonusGameFeatureHandlerComponent(requestHelper, _bonusComponent, Slot212Constants.DanceBoardBonusGameFeatureIds));
            _components.Add(new DanceBoardEventSenderComponent());

            _components.Add(new JackpotTooltipComponent("tooltip_btn"));
            _components.Add(new CustomBackgroundComponent("bg", "bg_0", "bg_2", "bg_1"));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new Slot137SoundComponent("free_spins_bg", "reels_spin_1", "respin_background"));
        }

        protected override void BuildIconEnumeratorComponent()
        {
            // Takes the re-spin feature ids, the Slot190 re-spin engine indexes copied into a
            // list, the regular icons and 36.
            _components.Add(new Slot212IconEnumeratorComponent(Slot212Constants.DanceBoardRespinFeatureIds, Slot190Constants.RespinEngineIndexes.ToList(), Slot212Constants.RegularIcons, 36));
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new CustomMultiEngineGameStateMachineComponent<Slot212GameStateMachine<SpinResponse>>(-1));
        }

        protected override void BuildWildActivatorComponent()
        {
            //autoload enhancier не нужен
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            // This hook and the scatter and free-spin hooks below pass the same _landingAnimators
            // array. The free-spin component also gets the multiplier handler from the field.
            _components.Add(new Slot212RegularAnimationComponent(_landingAnimators, true));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot212ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot212FreeSpinsAnimationComponent(_multiplierComponent, _landingAnimators));
        }
    }
}
