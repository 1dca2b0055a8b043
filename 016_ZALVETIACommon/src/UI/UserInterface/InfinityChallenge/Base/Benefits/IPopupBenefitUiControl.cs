/*
 * Popup benefit control that exposes its root Node. InitializeAsync fills it from chest info and
 * is awaited. InitializeSpecialItemBadgeAsync returns void and takes badge controls already built,
 * such as the list from IAlbumSpecialItemBadgeController.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using Evtero.Scene.V3;
using Slots.Common.API.Model.Collectibles;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Benefits
{
    public interface IPopupBenefitUiControl
    {
        AbstractNode Node { get; }
        Task InitializeAsync(ChestInfo chestInfo);
        void InitializeSpecialItemBadgeAsync(List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls);
    }
}
