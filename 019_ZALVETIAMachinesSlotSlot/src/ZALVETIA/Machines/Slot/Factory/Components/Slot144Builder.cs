/*
 * Builds the component list for a slot driven by a dynamic game state machine, with a
 * state-machine bonus start, reference anticipators and a footer typed to Slot144Footer. The
 * landing animators are created once and shared with the delay component and the scatter, regular,
 * free-spin and bonus animation components. For that reason BuildLandingAnimators has to run
 * before those four steps. The slot parameters are constructed directly rather than through
 * PostConstructionFactory.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.Slot.Slot144;
using ZALVETIA.Machines.Slot.Slot.Slot144.FreeSpinsIntro;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ZALVETIA.Machines.Slot.Slot.Slot125.Popups;
using ZALVETIA.Machines.Slot.SlotCommon.Slot102;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot144Builder : DynamicGameStateMachineBuilder
    {
        /// <summary>
        /// Protected so that derived builders can read the shared animator array; it is null until
        /// BuildLandingAnimators runs.
        /// </summary>
        protected BaseLandingAnimationComponent[] _landingAnimators;

        #region overrie

        protected override void BuildWildActivatorComponent()
        {
            //nope
        }

        protected override void BuildBonusGameComponent()
        {
            // The flag is passed as given to the state-machine bonus start.
            _components.Add(new StateMachineStartBonusComponent(false));
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot144SlotParams();
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        protected override FooterComponent BuildFooterComponent()
        {
              return new FooterWithGameStateMachine<Slot144Footer>();
        }

        protected override void BuildScaleComponent()
        {
            // Shifts the reels by the given offset and scales them by 1.1 on both axes.
            _components.Add(new ScaleComponent(new Vector2D(-20, 3), new Vector2D(1.1f, 1.1f)));
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new RandomSlotSoundsComponent(false));
            // The same value 8 is passed to both the jackpot and the quick-hit animation
            // components, so changing one without the other makes them disagree.
            _components.Add(new Slot144JackpotComponent(8));
            _components.Add(new Slot144QuickHitAnimationComponent(8, new[] { 0 }));
            _components.Add(new AlternativeFreeSpinsBgSoundComponent(new[] { "reels_spin_0" }));
            _components.Add(new AdditionalFreeSpinsBgComponent());
            _components.Add(new Slot144CollapseIconsComponent());
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new Slot144LogoComponent("logo"));
            // The four numbers are passed through unchanged to the wild icon animation component.
            _components.Add(new Slot144WildIconAnimationComponent(15, 1541, 14, 1000));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            // Appended after everything the base step adds, so it comes last in that group; the
            // list order is passed as given.
            _components.Add(new UpperOrderedIconsDrawOrderComponent(new List<int> { 2 , 3, 1, 0}));
        }

        protected override void BuildLandingAnimators()
        {
            // Lists the same ids that the three single animators below use (1 for scatter, 0 for
            // bonus, 15 for wild).
            _components.Add(new LandedIconComponent(new List<int> { 0, 1, 15}, "anim", "anticipation"));
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseSingleLandingAnimationComponent<Slot144ScatterLandingAnimator>(false, 1),
                new BaseSingleLandingAnimationComponent<Slot144BonusLandingAnimator>(false, 0),
                new BaseSingleLandingAnimationComponent<Slot144WildLandingAnimator>(false, 15)
            };
            // Shared with the delay component, the component list and all four animation steps, so
            // every one of them refers to the same animator instances.
            _components.Add(new AfterStopDelayComponent(new ILandingAnimator[][] { _landingAnimators }));
            _components.AddRange(_landingAnimators);
        }        

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot144ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot144RegularSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot144FreeSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Slot144BonusAnimationComponent(_landingAnimators));
        }
        #endregion
    }
}
