using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems
{
    /// <summary>
    /// The badge of an album's special item (an ace card) that rewards and chests show beside their
    /// icon; layout groups place it.
    /// </summary>
    public class AlbumSpecialItemBadgeUiControl : LayoutElementUiControl
    {
        public AlbumSpecialItemBadgeUiControl(AbstractNode root)
            : base(root)
        {
        }
    }
}
