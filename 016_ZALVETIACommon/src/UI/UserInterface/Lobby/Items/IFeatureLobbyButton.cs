using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items
{
    /// <summary>
    /// A feature's button in the lobby: its node and button, and the states the feature shows
    /// through it (loading, ready, complete, in maintenance, locked).
    /// </summary>
    public interface IFeatureLobbyButton
    {
        ContainerNode Node { get; }

        ButtonNode Button { get; }

        void SetLoadingState();

        void SetReadyState();

        void SetCompleteState();

        void SetMaintenanceState();

        void SetLockedState();
    }
}
