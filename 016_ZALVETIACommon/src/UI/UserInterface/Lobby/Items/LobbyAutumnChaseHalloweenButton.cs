using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items
{
    /// <summary>
    /// The autumn chase's lobby button while the Halloween lobby button feature is on: the chase button's form (LobbyAutumnChaseButton) in its own scene.
    /// </summary>
    [SceneResource("FeaturesIcons/AutumnChaseIcon/sceneAutumnChaseHalloweenBtn.object")]
    public class LobbyAutumnChaseHalloweenButton : LobbyAutumnChaseButton
    {
        public LobbyAutumnChaseHalloweenButton(AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}
