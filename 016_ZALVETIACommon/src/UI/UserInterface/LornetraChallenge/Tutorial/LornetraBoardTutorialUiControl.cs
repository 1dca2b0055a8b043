using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Tutorial
{
    /// <summary>
    /// A page of the board game's tutorial, in the game's scene of its number.
    /// </summary>
    [DynamicSceneResource("{LornetraBoardGame}/Tutorial/page{1}.object")]
    public class LornetraBoardTutorialUiControl : InfinityChallengeTutorialUiControlBase
    {
        public LornetraBoardTutorialUiControl(ContainerNode node) : base(node)
        {
        }
    }
}
