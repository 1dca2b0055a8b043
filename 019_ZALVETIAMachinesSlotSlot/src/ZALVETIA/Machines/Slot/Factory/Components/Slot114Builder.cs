using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot114;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 114 from its classes, on the game state machine (its big videos' plan reads the spin's answer
    /// from the state machine's stop): a stack of wilds plays its big video over the reels before the win lines, and
    /// an anticipated stop plays the anticipating icons' animation reel by reel; the footer follows the state machine
    /// and hears its events, as the builders beside it have it.
    /// </summary>
    public class Slot114Builder : CommonGameStateMachineBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithGameStateMachine();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot114BigVideoActionPlanBuilderComponent());
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }
    }
}
