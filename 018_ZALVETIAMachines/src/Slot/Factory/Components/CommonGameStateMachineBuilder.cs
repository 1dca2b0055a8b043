using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// The component set of a machine played on the game state machine: the state machine that requests the spins
    /// in place of the base game logic, the animations of its regular, scatter, free spins and bonus spins on its
    /// transitions (built last), auto spins heard from the footer, the slot's start animation, its bonus's start from its state, and the hooks for a machine's
    /// experience and event senders.
    /// </summary>
    public class CommonGameStateMachineBuilder : CommonComponentsBuilder
    {
        protected override void BuildGameLogicComponent()
        {
            _components.Add(new NewGameStateMachineComponent());
        }

        /// <summary>
        /// The spin animations come after the rest (the machine's additional components too), so that they get what the
        /// machine built before them (its landing animators), and a machine that builds its own state machine keeps them.
        /// </summary>
        public override void BuildComponents()
        {
            base.BuildComponents();
            BuildSpinAnimationComponents();
        }

        /// <summary>Its regular, scatter, free spins' and bonus spins' animations, each of which a machine may pick.</summary>
        protected virtual void BuildSpinAnimationComponents()
        {
            BuildRegularSpinAnimationComponent();
            BuildScatterAnimationComponent();
            BuildFreeSpinsAnimationComponent();
            BuildBonusSpinAnimationComponent();
        }

        protected virtual void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new RegularSpinAnimationComponent());
        }

        protected virtual void BuildScatterAnimationComponent()
        {
            _components.Add(new ScatterAnimationComponent());
        }

        protected virtual void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new FreeSpinAnimationComponent());
        }

        protected virtual void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new BonusAnimationComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new AutoSpinGameLogicComponentListener(FooterComponent));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotStateMachineAnimationComponent());
        }

        /// <summary>
        /// Its bonus starts as the state machine enters it (the reels game's own bonus, which the default start waits on,
        /// never comes on a state machine), as the machines that build their own start it (144's, 182's, 205's).
        /// </summary>
        protected override void BuildBonusGameComponent()
        {
            _components.Add(new StateMachineStartBonusComponent(true));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            BuildExperienceComponent();
            BuildEventSenders();
        }

        /// <summary>The machine's experience component; none unless it adds one.</summary>
        protected virtual void BuildExperienceComponent()
        {
        }

        /// <summary>
        /// The senders of the footer's and the popups' events from the state machine's states (the machines that send
        /// their own put theirs in place of both).
        /// </summary>
        protected virtual void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }
    }
}
