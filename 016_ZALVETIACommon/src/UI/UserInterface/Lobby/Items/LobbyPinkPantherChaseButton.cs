using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items
{
    /// <summary>
    /// The Pink Panther chase's lobby button, in the scene of the variant's base path (regular or Valentine): the chase button's form (LobbyAutumnChaseButton) in its own scene.
    /// </summary>
    [DynamicSceneResource("{PinkPantherChase}/LobbyButton/scenePinkPantherChaseBtn.object")]
    public class LobbyPinkPantherChaseButton : LobbyAutumnChaseButton
    {
        public LobbyPinkPantherChaseButton(AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}
