using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.LotteryTickets;

namespace ZALVETIA.Common.UserInterface.LotteryTickets
{
    /// <summary>
    /// The tickets' inventory in the default look (LotteryTicketsScreenFactory picks it while the
    /// new look is off): the new look's nodes, states and counting, from the default look's scene.
    /// </summary>
    [SceneResource("Lottery/Tickets/LotteryTicket.object")]
    [NotUniquePerMoment(2)]
    public class TicketInventoryUiControl : TicketInventoryNewUiControl
    {
        public TicketInventoryUiControl(AbstractNode rootNode) : base(rootNode) { }
    }
}
