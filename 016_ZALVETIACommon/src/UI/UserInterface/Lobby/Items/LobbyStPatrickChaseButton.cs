using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items
{
    /// <summary>
    /// The St Patrick chase's lobby button: the chase button's form (LobbyAutumnChaseButton) in its own scene.
    /// </summary>
    [SceneResource("FeaturesIcons/StPatrickChaseIcon/sceneStPatrickChaseBtn.object")]
    public class LobbyStPatrickChaseButton : LobbyAutumnChaseButton
    {
        public LobbyStPatrickChaseButton(AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}
