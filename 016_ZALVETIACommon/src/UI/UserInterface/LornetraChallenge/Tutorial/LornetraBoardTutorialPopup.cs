using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Tutorial
{
    /// <summary>
    /// The board game's tutorial: the board challenges' tutorial in the game's own scene (its
    /// feature fills the path).
    /// </summary>
    [DynamicSceneResource("{LornetraBoardGame}/Tutorial/scene.object")]
    public class LornetraBoardTutorialPopup : InfinityChallengeTutorialPopup
    {
        public LornetraBoardTutorialPopup(ContainerNode root, ScreenManager screenManager, InfinityChallengeTutorialPageFactory pageFactory)
            : base(root, screenManager, pageFactory)
        {
        }
    }
}
