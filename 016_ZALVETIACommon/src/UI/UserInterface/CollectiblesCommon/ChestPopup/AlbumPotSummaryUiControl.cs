using Evtero.Scene.V3;
using ZALVETIA.Common.UserInterface.Collectibles.Chest.Summary;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup
{
    /// <summary>
    /// A summary page of the album's chest popup: the chest summary's page in the album's table.
    /// </summary>
    public class AlbumPotSummaryUiControl : ChestSummaryUiControl
    {
        public AlbumPotSummaryUiControl(ContainerNode node) : base(node)
        {
        }
    }
}
