using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.GameIconFactory.SceneItems
{
    /// <summary>
    /// A machine's icon in a lobby row.
    /// </summary>
    [SceneResource("Lobby/GameIcons/sceneIcon.object")]
    public class LobbyIconUiControl : BaseLobbyIconUiControl
    {
        public LobbyIconUiControl(AbstractNode root) : base(root)
        {
        }
    }

    /// <summary>
    /// A machine's big icon (the general big icon's overlays).
    /// </summary>
    [SceneResource("Lobby/GeneralBigIcon/sceneIcon.object")]
    public class LobbyBigIconUiControl : BaseLobbyIconUiControl
    {
        public LobbyBigIconUiControl(AbstractNode root) : base(root)
        {
        }
    }

    /// <summary>
    /// A machine's icon inline in a room's row.
    /// </summary>
    [SceneResource("Lobby/GameIcons/sceneInlineRoomIcon.object")]
    public class LobbyInlineRoomIconUiControl : BaseLobbyIconUiControl
    {
        public LobbyInlineRoomIconUiControl(AbstractNode root) : base(root)
        {
        }
    }
}
