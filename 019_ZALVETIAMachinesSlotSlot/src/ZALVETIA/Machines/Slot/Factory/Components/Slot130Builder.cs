/*
 * Configures a six-column, five-row slot game on DynamicGameStateMachineBuilder, reusing Slot108
 * substitute-wild and burning components alongside Slot130 spin animations. Build steps pass
 * objects to each other through fields. The wild-activator step creates the substitute icon id
 * manager that the additional-component step later adds to the list. The landing-animator step
 * creates the array given to the scatter, regular and free-spin animation components. These steps
 * rely on running in that order, since an earlier reader would see null in the field.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot108;
using ZALVETIA.Machines.Slot.Slot.Slot130;
using ZALVETIA.Machines.Slot.Slot.Slot130.Animations;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot130Builder : DynamicGameStateMachineBuilder
    {
        private Slot108SubstituteWildComponent _substituteWildComponent;
        private Slot108SubstituteIconIdManager _substituteIconIdManager;
        /// <summary>
        /// A one-element array shared by reference between the component list, the after-stop delay
        /// and the three spin animation components.
        /// </summary>
        private BaseSingleLandingAnimationComponent<ConditionalLandingAnimator>[] _landingAnimators;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Each call returns a new parameter object. Its wild icon list holds nine entries, for
            // icon ids 0 and 14 through 21, each built with second argument 1.
            return new DefaultGraphicsSlotParams
            {
                SlotColumns = 6,
                SlotRows = 5,
                FooterType = FooterType.Slot128,
                WildIcons = new System.Collections.Generic.List<ReelsEngine.IconDescr>
                {
                    new ReelsEngine.IconDescr(0, 1),
                    new ReelsEngine.IconDescr(14,1),
                    new ReelsEngine.IconDescr(15, 1),
                    new ReelsEngine.IconDescr(16, 1),
                    new ReelsEngine.IconDescr(17, 1),
                    new ReelsEngine.IconDescr(18, 1),
                    new ReelsEngine.IconDescr(19, 1),
                    new ReelsEngine.IconDescr(20, 1),
                    new ReelsEngine.IconDescr(21, 1)
                },
                ResourceConvention = new SeparatedResourceNameConvention()
            };
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new ZALVETIA.Machines.Slot.Footer.FooterWithGameStateMachine<FooterWithTotalWinWithoutLines>();
        }

        protected override void BuildStartSlotAnimationComponent()
        {
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            return new Slot130ResponseProviderFactory();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        protected override void BuildWildActivatorComponent()
        {
            _substituteIconIdManager = new Slot108SubstituteIconIdManager();
            // The wild component and the list entry added later share this one manager instance.
            _substituteWildComponent = new Slot108SubstituteWildComponent(_substituteIconIdManager);
            _components.Add(_substituteWildComponent);
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            // Inserted at index 0 after the base call, so the burning animation precedes every
            // base and added component.
            _components.Insert(0, new Slot108BurningAnimationComponent(Slot108Constants.BurningWildIconIds));
            _components.Add(new AlternativeFreeSpinsBgSoundComponent(new[] { "fs_bg_sound" }));
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new DefaultIconsDrawOrderComponent(new System.Collections.Generic.List<int> { 12, 13, 11 }, new System.Collections.Generic.List<int> { 22, 23, 12, 13, 11 }));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            // Adds the manager created in BuildWildActivatorComponent; the value is null if that
            // step has not run first.
            _components.Add(_substituteIconIdManager);
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot130ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot130RegularSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot130FreeSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildLandingAnimators()
        {
            // Icon 11 is the only id given to both the landed-icon component and the single
            // landing animator.
            _components.Add(new LandedIconComponent(new List<int>() { 11 }, "anim", new[] { "anticipation" }));
            _landingAnimators = new[]
            {
                new BaseSingleLandingAnimationComponent<ConditionalLandingAnimator>(
                    false,
                    new [] { 11 })
            };
            // The animators go into the component list and also stay in the field for the
            // animation steps.
            _components.AddRange(_landingAnimators);
            // The delay component receives the animator array wrapped in an outer array of one
            // element.
            _components.Add(new AfterStopDelayComponent(new[] { _landingAnimators }));
        }

        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new ExtraWinsComponents.CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show",
                "slot/popups/megawin/scene.object", "show", 0.8f));
        }
    }
}
