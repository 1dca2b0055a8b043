/*
 * Builds machine 83 by overriding the hook methods of the common game state machine builder. Most
 * hooks append a machine-specific component to the inherited _components list. The parameters and
 * footer hooks return their object to the caller instead.
 */
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot83;
using ZALVETIA.Machines.Slot.Slot.Slot83.Praise;
using ZALVETIA.Machines.Slot.Slot.Slot83.StartSlot;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 83 from its classes: its game state machine with the cloning respin's recovery, its footer,
    /// icon model, reel engine and action plans, the magician's cloning after a win, the reels' stop twink, its
    /// start animation, praise and scatter picker.
    /// </summary>
    public class Slot83Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Returns a new params object on every call rather than a shared field.
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new MagicShowSlotsParams();
        }

        /// <summary>
        /// The footer is returned, not added to _components; the base decides where it goes.
        /// </summary>
        protected override FooterComponent BuildFooterComponent()
        {
            return new MagicShowFooterComponent();
        }

        /// <summary>
        /// Has no base call, so only these two senders are added here.
        /// </summary>
        protected override void BuildEventSenders()
        {
            _components.Add(new MagicShowFooterEventSenderComponent());
            _components.Add(new SlotEventSenders.PopupEventSenderComponent());
        }

        /// <summary>
        /// Swaps in the state machine that carries the cloning respin's recovery.
        /// </summary>
        protected override void BuildGameLogicComponent()
        {
            _components.Add(new MagicShowGameStateMachineComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new MagicShowIconModelComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new ReelEngineComponent<MagicShowReelEngine>());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new MagicShowActionPlanBuilderComponent());
        }

        protected override void BuildScatterGameComponent()
        {
            _components.Add(new MagicShowScatterGameSelectorComponent());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new MagicShowStartSlotAnimationComponent());
        }

        /// <summary>
        /// Calls the base first, so its additional components come before the three machine-83 ones
        /// in _components.
        /// </summary>
        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new MagicShowIconsCloningComponent());
            _components.Add(new MagicShowReelStopedComponent());
            _components.Add(new MagicShowPraiseComponent());
        }
    }
}
