using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot4;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot4 game components: the game state machine's set, with its footer of line buttons and its own
    /// line animations.
    /// </summary>
    public class Slot4Builder : CommonGameStateMachineBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new CleopatraFooterComponent();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new CleopatraActionPlanBuilderComponent());
        }
    }
}
