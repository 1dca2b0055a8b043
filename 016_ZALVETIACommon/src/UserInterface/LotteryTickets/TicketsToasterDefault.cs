using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.LotteryTickets;

namespace ZALVETIA.Common.UserInterface.LotteryTickets
{
    /// <summary>
    /// The tickets' toaster in the default look: the new look's nodes and states, from the default look's
    /// scene (LotteryTicketsScreenFactory picks it while the new look is off).
    /// </summary>
    [SceneResource("Lottery/Toaster/Toaster.object")]
    public class TicketsToasterDefault : TicketsToasterNewLook
    {
        public TicketsToasterDefault(AbstractNode rootNode) : base(rootNode) { }
    }
}
