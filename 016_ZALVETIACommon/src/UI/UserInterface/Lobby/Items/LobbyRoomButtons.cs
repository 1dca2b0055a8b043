using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items
{
    /// <summary>
    /// The lobby's button into the golden room.
    /// </summary>
    [SceneResource("Lobby/sceneGoldenRoomButton.object")]
    public class LobbyGoldenRoomButtonUiControl : UiControl
    {
        public LobbyGoldenRoomButtonUiControl(AbstractNode root) : base(root)
        {
        }
    }

    /// <summary>
    /// The lobby's button to the infinity challenge's map.
    /// </summary>
    [SceneResource("Lobby/sceneInfinityButton.object")]
    public class LobbyInfinityButton : UiControl
    {
        public LobbyInfinityButton(AbstractNode root) : base(root)
        {
        }
    }
}
