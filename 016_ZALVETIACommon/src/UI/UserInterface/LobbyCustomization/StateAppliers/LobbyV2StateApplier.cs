using Slots.Common.StatesApplierSystem.StateAppliers;

namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization.StateAppliers
{
    /// <summary>
    /// The lobby screen's state applier; it holds the lobby until it is disposed with it.
    /// </summary>
    public class LobbyV2StateApplier : IStateApplier
    {
        public LobbyV2StateApplier(LobbyV2UiControl lobby)
        {
            Lobby = lobby;
        }

        public LobbyV2UiControl Lobby { get; private set; }

        public void Dispose()
        {
            Lobby = null;
        }
    }
}
