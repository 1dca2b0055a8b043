using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot190;
using ZALVETIA.Machines.Slot.Slot.Slot190.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot212;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 190 (in the form of 212's builder, which builds on 190's re-spins): the
    /// regular 5x3 engine and the three re-spins' row engines that 212's parameters lay out, the re-spin engines active
    /// while its detector sees the lock-it-link feature; its event sender tells the lock-it-link's and the re-spins' starts
    /// and ends, its scatters land as 212's do and its engines stop in turn with their landings. Its lock-it-link bonus
    /// itself (the stacks, their animations and its in-game bonus) stands in no file.
    /// </summary>
    public class Slot190Builder : MultiEngineComponentsBuilder
    {
        private const int RegularEngineIndex = 0;
        private const int ReelCount = 5;
        private const int LineCount = 3;
        /// <summary>The lock-it-link's re-spins at most (invented: no file gives it).</summary>
        private const int MaxRespinsAmount = 3;

        private readonly IActivityEngineDetector _respinDetector = new Slot190ActivityEngineDetector(SpinResponseExtensions.LockItLinkFeatureType);
        private BaseLandingAnimationComponent[] _landingAnimators;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(() => new Slot212SlotParams(_respinDetector));
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildReelEngineComponent()
        {
            base.BuildReelEngineComponent();
            _components.Add(new MultiEngineDefaultReelEngineComponent(RegularEngineIndex));
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new RespinMultiEngineGameStateMachineComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new RespinsAutoSpinAnimationComponent(FooterComponent));
        }

        public override void BuildReelsTouchAreaComponent()
        {
            _components.Add(new AnimEngineReelsTouchAreaComponent(RegularEngineIndex));
        }

        protected override void BuildLandingAnimators()
        {
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<Slot190ScatterLandingAnimator>(RegularEngineIndex, false, Slot190Constants.ScatterIconIndex)
            };
            _components.Add(new AfterStopDelayComponent(new[] { _landingAnimators }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot190RegularSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
        }

        /// <summary>
        /// Its bonus (its pick game, at the level of the room the spin names) starts as its game state machine enters it,
        /// as 212's bonus on 190's game does; the progressives are taken again once it ended.
        /// </summary>
        protected override void BuildBonusGameComponent()
        {
            _components.Add(new ProgressiveStateMachineStartBonusComponent(true));
        }

        protected override void BuildExperienceComponent()
        {
            _components.Add(new RespinExperienceComponent());
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new Slot190EventSender(SpinResponseExtensions.LockItLinkFeatureType, MaxRespinsAmount, ReelCount, LineCount));
            _components.Add(new RespinFooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }
    }
}
