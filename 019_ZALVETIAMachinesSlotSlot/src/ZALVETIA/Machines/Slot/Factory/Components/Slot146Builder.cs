/*
 * Assembles the component list of one slot game by overriding the build steps of
 * DynamicNoWinLinesGameStateMachineBuilder. The builder creates one ExpandableReelOperation, one
 * ExpandableReelScaleBgComponent, one ExpandebleReelAnimation and one
 * ShakeEffectBackgroundComponent, and passes the same objects to the reel engine and to the
 * regular, scatter and free spins animation components. BuildLandingAnimators fills the landing
 * animator array that those three animation components receive, so it has to run before them. The
 * footer component is returned as the footer and is also passed to the random multiplier
 * component.
 */
namespace ZALVETIA.Machines.Slot.Factory.Components
{
    using System.Collections.Generic;
    using ZALVETIA.Machines.Slot.Components.LandingAnimator;
    using ZALVETIA.Machines.Slot.Components.ReelsEffects;
    using ZALVETIA.Machines.Slot.ExtraWinsComponents;
    using ZALVETIA.Machines.Slot.ReferenceAnticipators;
    using ZALVETIA.Machines.Slot.Slot.Slot135.ReferenceAnimathion;
    using ZALVETIA.Machines.Slot.Slot.Slot146;
    using ZALVETIA.Machines.Slot.Slot.Slot146.ExpandableReel;
    using ZALVETIA.Machines.Slot.SlotCommon;

    public class Slot146Builder : DynamicNoWinLinesGameStateMachineBuilder
    {
        /// <summary>
        /// The same instance is added to _components and is also wrapped by _animation, so both
        /// uses act on one object.
        /// </summary>
        private readonly ReferenceFliyngAnimationComponent _fliyngAnimationComponent;

        private readonly ExpandableReelScaleBgComponent _scale =
            new ExpandableReelScaleBgComponent(Slot146Constants.ScaleFactor, 500, 2);

        private readonly ExpandableReelOperation _operation = new ExpandableReelOperation();

        private readonly ExpandebleReelAnimation _animation;

        private readonly Slot146FooterComponent _footerComponent;

        private readonly SeparatedResourceSlotParams _slotParams;

        /// <summary>
        /// This field is not readonly because BuildLandingAnimators assigns it. It stays null until
        /// then, and any spin animation builder that runs earlier receives null.
        /// </summary>
        private BaseLandingAnimationComponent[] _landingAnimators;

        private readonly ShakeEffectBackgroundComponent _shakeBg;

        public Slot146Builder()
        {
            var referenceObjectActivator = new Slot146ReferenceObjectActivator(new AnimationNameConvention());
            // The activator is handed only to the flying component. That component must exist
            // before _animation is built on the next statement, because _animation takes it as an
            // argument.
            this._fliyngAnimationComponent = new ReferenceFliyngAnimationComponent(referenceObjectActivator);
            this._animation =
                new ExpandebleReelAnimation(this._fliyngAnimationComponent, 4, 2400, 4);
            this._footerComponent = new Slot146FooterComponent();
            this._slotParams = new Slot146SlotParams();
            this._shakeBg = new ShakeEffectBackgroundComponent(50, 2400, 5, null);
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return this._slotParams;
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        /// <summary>
        /// The base version is not called, so nothing the base class would add here ends up in the
        /// list.
        /// </summary>
        protected override void BuildAdditionalComponents()
        {
            this._components.Add(this._scale);
            this._components.Add(this._fliyngAnimationComponent);
            // Insert at index 0 puts the random multiplier at the head of the list. It goes ahead
            // of every component already added and ahead of the ones added here.
            this._components.Insert(0, new Slot146RandomMultiplierComponent(this._footerComponent));
            this._components.Add(new TotalWinAnimationComponent(this.FooterComponent));
            this._components.Add(new AlternativeAutoSpinsSoundComponent("reels_spin_0", "reels_spin_1"));
            this._components.Add(new WelcomeSoundComponent());
            this._components.Add(new RandomSlotSoundsComponent());

            this._components.Add(this._shakeBg);
        }

        public override void BuildIconModelComponent()
        {
            this._components.Add(new RightIconModelComponent());
        }

        protected override Footer.FooterComponent BuildFooterComponent()
        {
            return this._footerComponent;
        }

        protected override void BuildMegaBigWinComponents()
        {
            this._components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show", "slot/popups/megawin/scene.object", "show"));
        }

        protected override void BuildReelEngineComponent()
        {
            // The reel engine gets the same _operation that the three spin animation components
            // receive, so they share reel-expansion state.
            this._components.Add(new ExpandableReelReelEngineComponent(this._operation, Slot146Constants.SimpleLineCount, Slot146Constants.ReelOffset, false));
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            // The regular, scatter and free spins components get identical arguments, including
            // the shared _landingAnimators array, scale, animation, operation and shake instances.
            this._components.Add(new Slot146RegularSpinAnimationComponent(this._landingAnimators, this._scale, this._animation, this._operation, this._shakeBg, Slot146Constants.SimpleLineCount, Slot146Constants.FakeIconId, Slot146Constants.TimeBeforeScale, Slot146Constants.TimeBetweenScale, Slot146Constants.ReelOffset));
        }

        protected override void BuildScatterAnimationComponent()
        {
            this._components.Add(new Slot146ScatterAnimationComponent(this._landingAnimators, this._scale, this._animation, this._operation, this._shakeBg, Slot146Constants.SimpleLineCount, Slot146Constants.FakeIconId, Slot146Constants.TimeBeforeScale, Slot146Constants.TimeBetweenScale, Slot146Constants.ReelOffset));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            this._components.Add(new Slot146FreeSpinsAnimationComponent(this._landingAnimators, this._scale, this._animation, this._operation, this._shakeBg, Slot146Constants.SimpleLineCount, Slot146Constants.FakeIconId, Slot146Constants.TimeBeforeScale, Slot146Constants.TimeBetweenScale, Slot146Constants.ReelOffset));
        }

        protected override void BuildLandingAnimators()
        {
            // Only the first scatter icon is used, so ScatterIcons must hold at least one entry or
            // the index 0 access fails.
            this._components.Add(new LandedIconComponent(new List<int> { this._slotParams.ScatterIcons[0].IconIndex },
                Slot146Constants.LeopardResource,
                Slot146Constants.MoveToAnti));

            this._landingAnimators = new BaseLandingAnimationComponent[]
                                         {
                                             new BaseSingleLandingAnimationComponent
                                                 <Slot146ConditionalLandingAnimator>(
                                                 false,
                                                 new[]
                                                     { this._slotParams.ScatterIcons[0].IconIndex })
                                         };
            // The animators are added to the component list first, and the AfterStopDelayComponent
            // is added after them.
            this._components.AddRange(this._landingAnimators);

            // The delay component receives an array of arrays whose single element is this
            // builder's landing animator array.
            this._components.Add(new AfterStopDelayComponent(new[] { this._landingAnimators }));
        }
    }
}
