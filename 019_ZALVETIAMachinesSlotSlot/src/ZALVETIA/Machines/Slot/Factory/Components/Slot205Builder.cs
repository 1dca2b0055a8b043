/*
 * Assembles machine 205's component list by overriding the dynamic builder's hooks, each of which
 * adds its parts to the shared _components list. The three landing animators are made once in
 * BuildLandingAnimators and kept in a field. That same array is then given to the after-stop
 * delay, added as components itself, and handed to the scatter, regular, free spins and bonus spin
 * animation components. Those four builders depend on the landings being built first, since the
 * field is null until then.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Slot.Slot.Slot144;
using ZALVETIA.Machines.Slot.Slot.Slot205;
using ZALVETIA.Machines.Slot.Slot.Slot205.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot205.Jackpot;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 205 on the dynamic game state machine builder, as its sibling 144: its footer with the free spins'
    /// average bet, its jackpot panel of four jackpots and its regular, scatter and free spins' stops with 144's landings.
    /// </summary>
    public class Slot205Builder : DynamicGameStateMachineBuilder
    {
        /// <summary>Shared with the spin animation components, which the base builds after the landings.</summary>
        private BaseLandingAnimationComponent[] _landingAnimators;

        /// <summary>
        /// Left empty, so no wild activator component is added for this machine.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new StateMachineStartBonusComponent(false));
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot205SlotParams();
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
            return new Slot205FooterComponent();
        }

        protected override void BuildAdditionalComponents()
        {
            // The base's additional components are added first, so these four follow them in the
            // list.
            base.BuildAdditionalComponents();
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new Slot144JackpotComponent(new Slot205JackpotPanelHelper()));
            _components.Add(new WelcomeSoundComponent());
        }

        /// <summary>144's landings of its scatters (1), bonus icons (0) and wilds (15).</summary>
        protected override void BuildLandingAnimators()
        {
            // Takes the same icon ids that the three animators below use, so the two lists must be
            // kept in step.
            _components.Add(new LandedIconComponent(new List<int> { 0, 1, 15 }, "anim", "anticipation"));
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseSingleLandingAnimationComponent<Slot144ScatterLandingAnimator>(false, 1),
                new BaseSingleLandingAnimationComponent<Slot144BonusLandingAnimator>(false, 0),
                new BaseSingleLandingAnimationComponent<Slot144WildLandingAnimator>(false, 15)
            };
            // All three animators go in as a single group, wrapped in a one-element jagged array.
            _components.Add(new AfterStopDelayComponent(new ILandingAnimator[][] { _landingAnimators }));
            // The same instances are also registered as components in their own right, after the
            // delay component.
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildScatterAnimationComponent()
        {
            // This builder and the next three share the one animator array rather than making
            // their own.
            _components.Add(new Slot205ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot205RegularSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot205FreeSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            // Bonus spins reuse 144's animation component with 205's animators.
            _components.Add(new Slot144BonusAnimationComponent(_landingAnimators));
        }
    }
}
