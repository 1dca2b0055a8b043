using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.LotteryTickets;

namespace ZALVETIA.Common.UserInterface.LotteryTickets
{
    /// <summary>
    /// The locked tickets' inventory in the default look: the new look's nodes and states, from the default look's
    /// scene (LotteryTicketsScreenFactory picks it while the new look is off).
    /// </summary>
    [SceneResource("Lottery/Tickets/LotteryLockedTicket.object")]
    public class TicketLockedInventoryUiControl : TicketLockedInventoryNewLookUiControl
    {
        public TicketLockedInventoryUiControl(AbstractNode rootNode) : base(rootNode) { }
    }
}
