/*
 * Asynchronously creates one album special item badge control. It uses Regular size and no
 * cancellation unless the caller passes other values.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon
{
    public interface IAlbumSpecialItemBadgeFactory
    {
        Task<AlbumSpecialItemBadgeUiControl> GetSpecialItem(SpecialItemBadgeSize badgeSize = SpecialItemBadgeSize.Regular,
            CancellationToken token = default);
    }
}
