/*
 * Assembles the components for a slot built on the dynamic game-state-machine builder, using
 * hard-coded icon ids instead of a loaded config. BuildLandingAnimators creates three
 * single-landing animators and stores them in _landingAnimators. They are registered as components
 * and shared with the regular-spin, scatter and after-stop-delay components. The mega and big win
 * components are added from BuildRegularSpinAnimationComponent, and BuildMegaBigWinComponents is
 * left empty.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot122;
using ZALVETIA.Machines.Slot.Slot.Slot130.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot153.LandingAnimators;
using ZALVETIA.Machines.Slot.Slot.Slot156;
using ZALVETIA.Machines.Slot.Slot.Slot156.BaseGame;
using ZALVETIA.Machines.Slot.Slot.Slot156.FreeSpins;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.SlotCommon.Slot102;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot156Builder : DynamicGameStateMachineBuilder
    {
        /// <summary>
        /// Set by BuildLandingAnimators. The regular-spin and scatter animation components receive
        /// whatever this field holds when they are built, so they get the animators only if
        /// BuildLandingAnimators has already run.
        /// </summary>
        private ParametricSingleLandingAnimationComponent<ParametricLandingAnimator>[] _landingAnimators;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot156SlotParams();
        }

        /// <summary>
        /// Empty override: no start-slot animation component is added and the base version is not
        /// called.
        /// </summary>
        protected override void BuildStartSlotAnimationComponent()
        {
        }

        /// <summary>
        /// Empty override: no wild activator component is added.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        protected override void BuildAdditionalComponents()
        {
            // Base components come first. Two progress panels follow, built with the lists {12}
            // and {14}, each paired with a NullSlotBonus and given ids 4 and 5. The free-spins
            // panel view is named "progress_bar_fs".
            base.BuildAdditionalComponents();
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new AlternativeFreeSpinsBgSoundComponent(new[] { "fs_bg_sound" }));
            _components.Add(new Slot156BaseGameProgressPanelComponent(new Slot156BaseGameProgressPanel(new Slot156BaseGameProgressPanelView(EventAggregator), new List<int> { 12 }, new Slot156IconsFinder(), new Slot156BaseGameSubstituteIconsHolder()),
                                new NullSlotBonus()).WithId(4));
            _components.Add(new Slot156FreeSpinProgressPanelComponent(
                            new Slot156FreeSpinProgressPanel(new Slot156ProgressPanelViewBase(EventAggregator).WithName("progress_bar_fs"), new List<int> { 14 }, new Slot156IconsFinder()),
                            new NullSlotBonus()).WithId(5));
            _components.Add(new UpperOrderedIconsDrawOrderComponent(new List<int> { 29, 28, 27, 13}));
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new Slot122StartBonusComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            // The game logic is the Slot156 state machine, parameterised on SpinResponse.
            _components.Add(new CustomGameStateMachineComponent<Slot156GameStateMachine<SpinResponse>>());
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot156FreespinAnimationComponent());
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            // The mega and big win components are added here alongside the regular-spin animation,
            // because BuildMegaBigWinComponents below adds nothing.
            _components.Add(new Slot130RegularSpinAnimationComponent(_landingAnimators));

            _components.Add(new MegaWinComponent());
            _components.Add(new BigWinComponent());
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot130ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Slot156BonusAnimationComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SlotCommon.SymbolIconModelComponent());
        }

        protected override void BuildMegaBigWinComponents()
        {
        }

        protected override void BuildLandingAnimators()
        {
            // The values 1, 13, 12 and 14 passed to LandedIconComponent are the same values given
            // as the trailing arguments of the three animators below.
            _components.Add(new LandedIconComponent(new List<int>() { 1, 13, 12, 14 }, new[] { "anticipation" }));

            // The second animator passes null where the other two pass a five-element array.
            _landingAnimators = new[]
            {
                new ParametricSingleLandingAnimationComponent<ParametricLandingAnimator>(false, 3, new[] {0, 1, 1, 1, 0}, 1),
                new ParametricSingleLandingAnimationComponent<ParametricLandingAnimator>(false, 1, null, 13),
                new ParametricSingleLandingAnimationComponent<ParametricLandingAnimator>(false, 1, new[] { 1, 1, 1, 1, 1 }, 12, 14)
            };

            // The same animator instances go into the component list, the delay component, and the
            // animation components that read _landingAnimators.
            _components.AddRange(_landingAnimators);
            _components.Add(new AfterStopDelayComponent(_landingAnimators));
        }

        protected override void BuildScaleComponent()
        {
            // Two vectors are passed here, unlike the single-vector ScaleComponent used elsewhere.
            _components.Add(new ScaleComponent(new Evtero.Vector2D(0f, 18f), new Evtero.Vector2D(1f, 1.05f)));
        }
    }
}
