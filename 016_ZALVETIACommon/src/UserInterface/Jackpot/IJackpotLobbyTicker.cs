/*
 * Declares a lobby jackpot ticker as a popup with a unit result, exposing a settable visibility
 * flag and a winners holder node.
 */
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UserInterface.Jackpot
{
    public interface IJackpotLobbyTicker : IPopupV3<Unit>
    {
        bool TickerVisible { get; set; }

        ControlNode WinnersHolder { get; }
    }
}
