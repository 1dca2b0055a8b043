using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items.LobbyInlineMachines
{
    /// <summary>
    /// A lobby item that holds two machines' inline icons side by side.
    /// </summary>
    [SceneResource("Lobby/sceneInline2Machines.object")]
    public class LobbyInline2MachinesHolder : UiControl
    {
        public LobbyInline2MachinesHolder(AbstractNode root) : base(root)
        {
        }
    }
}
