/*
 * Builds album special item badge controls for a chest and counts its special items.
 * GetSpecialItemList is asynchronous and defaults to Regular badge size, while
 * GetSpecialItemsCount is synchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using Slots.Common.API.Model.Collectibles;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon
{
    public interface IAlbumSpecialItemBadgeController
    {
        Task<List<AlbumSpecialItemBadgeUiControl>> GetSpecialItemList(ChestInfo chestInfo,
            SpecialItemBadgeSize badgeSize = SpecialItemBadgeSize.Regular);

        int GetSpecialItemsCount(ChestInfo chestInfo);
    }
}
