using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items
{
    /// <summary>
    /// The July 4th (Liberty) chase's lobby button: the chase button's form (LobbyAutumnChaseButton) in its own scene.
    /// </summary>
    [SceneResource("FeaturesIcons/ChallengesJuly4Icon/sceneChallengesJuly4Btn.object")]
    public class LobbyChallengeJuly4Button : LobbyAutumnChaseButton
    {
        public LobbyChallengeJuly4Button(AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}
