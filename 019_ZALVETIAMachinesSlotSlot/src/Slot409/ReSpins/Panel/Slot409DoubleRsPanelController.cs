/*
 * Copies the chest rewards from the latest server response onto the re-spins panels, or clears
 * them. Each reward names its grid type, whose Value() is used as the panel tag, and its chest
 * type. One call can therefore update chests on several panels.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Panel
{
    public class Slot409DoubleRsPanelController
    {
        private readonly Slot409ReSpinsPanelAggregationController _panelAggregationController;
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;

        /// <summary>
        /// Prefers the current spin response and falls back to the start-game response only when no
        /// spin response is current.
        /// </summary>
        private Slot409ChestRewardsModel ChestRewardsModel => _spinModel.Current?.ChestRewards ?? _startModel.Current.ChestRewards;

        public Slot409DoubleRsPanelController(Slot409ReSpinsPanelAggregationController panelAggregationController,
            IResponseProvider<Slot409MaasStartGameModel> startModel,
            IResponseProvider<Slot409MaasSpinModel> spinModel)
        {
            _panelAggregationController = panelAggregationController;
            _startModel = startModel;
            _spinModel = spinModel;
        }

        public void SetValue()
        {
            foreach (Slot409ChestRewardModel reward in ChestRewardsModel.ChestsReward)
            {
                // The grid type's Value() must match a panel Tag in the aggregation controller, or
                // the controller's dictionary lookup throws.
                _panelAggregationController.SetValue(reward.GridType.Value(), reward.ChestType, reward.Reward);
            }
        }

        /// <summary>
        /// Writes 0 to every chest listed in the rewards rather than removing them, so the same
        /// panels and chests stay addressed.
        /// </summary>
        public void ResetValue()
        {
            foreach (Slot409ChestRewardModel reward in ChestRewardsModel.ChestsReward)
            {
                _panelAggregationController.SetValue(reward.GridType.Value(), reward.ChestType, 0.0);
            }
        }
    }
}
