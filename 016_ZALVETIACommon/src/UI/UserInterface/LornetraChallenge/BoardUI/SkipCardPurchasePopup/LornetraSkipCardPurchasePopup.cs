using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.SkipCardPurchasePopup
{
    /// <summary>
    /// The board game's skip card purchase popup: the board challenges' popup, in their shared
    /// scene (its factory names no feature).
    /// </summary>
    [DynamicSceneResource("{InfinityCommon}/SkipCardPurchasePopup/scenePurchasePopup.object")]
    public class LornetraSkipCardPurchasePopup : InfinityChallenge.Base.BoardUI.SkipCardPurchasePopup.SkipCardPurchasePopup
    {
        public LornetraSkipCardPurchasePopup(ContainerNode node) : base(node)
        {
        }
    }
}
