using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items
{
    /// <summary>
    /// The Aztec dig chase's lobby button: the chase button's form (LobbyAutumnChaseButton) in its own scene.
    /// </summary>
    [SceneResource("FeaturesIcons/AztecDigIcon/sceneAztecDigBtn.object")]
    public class LobbyAztecChaseButton : LobbyAutumnChaseButton
    {
        public LobbyAztecChaseButton(AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}
