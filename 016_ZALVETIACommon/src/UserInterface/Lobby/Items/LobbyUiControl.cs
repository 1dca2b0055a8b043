using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Lobby.Items
{
    /// <summary>
    /// An item of the lobby's rooms (a machine holder, a feature button): the lobby places other
    /// controls into the node each item names as its container.
    /// </summary>
    public abstract class LobbyUiControl : UiControl
    {
        protected LobbyUiControl(AbstractNode root)
            : base(root)
        {
        }

        public abstract override AbstractNode Container { get; }
    }
}
