/*
 * When the slot component initializes, it writes the data provider's current ways count as text
 * into the ways panel and then resets the provider, so the next count is taken anew.
 */
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.MegaWays
{
    /// <summary>
    /// Shows the ways the slot opens on as the game starts.
    /// </summary>
    public class MegaWaysPanelComponent : SlotComponent
    {
        private readonly MegaWaysPanelController _panelController;
        private readonly IMegaWaysDataProvider _dataProvider;

        public MegaWaysPanelComponent(MegaWaysPanelController panelController, IMegaWaysDataProvider dataProvider)
        {
            _panelController = panelController;
            _dataProvider = dataProvider;
        }

        public override void Initialize()
        {
            _panelController.SetWaysValue(_dataProvider.GetMegaWaysCount().ToString());
            // The reset comes after the read, so the panel shows the count from before the reset.
            _dataProvider.Reset();
        }
    }
}
