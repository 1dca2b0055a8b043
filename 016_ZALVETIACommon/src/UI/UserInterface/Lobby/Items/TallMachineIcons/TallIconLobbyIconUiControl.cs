using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.GameIconFactory.SceneItems;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items.TallMachineIcons
{
    /// <summary>
    /// A machine's tall icon: its template holds its own button.
    /// </summary>
    [SceneResource("Lobby/TallMachineIcons/sceneTallIcon.object")]
    public class TallIconLobbyIconUiControl : BaseLobbyIconUiControl
    {
        public TallIconLobbyIconUiControl(AbstractNode root) : base(root)
        {
        }
    }
}
