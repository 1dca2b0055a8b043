using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Dices
{
    /// <summary>
    /// The board game's dice, which its factory makes for the board's dice holder. Scene path in
    /// the forms beside it (invented).
    /// </summary>
    [DynamicSceneResource("{LornetraBoardGame}/Dices/sceneDices.object")]
    public class DicesUiControl : UiControl
    {
        public DicesUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}
