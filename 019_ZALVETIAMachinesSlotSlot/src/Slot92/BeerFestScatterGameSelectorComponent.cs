/*
 * Scatter game selector for BeerFest. It builds a BeerFestScatterPopup whose buttons are found by
 * the pattern item_{0}. Before the popup appears, it stops every anticipation animation on every
 * reel column. Load caches the game environment and column count that PrepareSlot relies on, so
 * Load must run first.
 */
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V2;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot92
{
    internal class BeerFestScatterGameSelectorComponent : CompatibleScatterGameSelectorComponent
    {
        private GameEnvironment _gameEnvironment;
        private int _slotColumns;

        protected override IScatterPopup CreateScatterPopup()
        {
            var popupDto = new ScatterPopupConfigurationDto()
            {
                ButtonNamePattern = "item_{0}"
            };

            // The feature manager's total feature value is passed in the totalBet position.
            return new BeerFestScatterPopup(_scatterGameRequest,
                                             _resourceFactory,
                                             _gameFeatureManager.TotalFeatureValue,
                                             popupDto,
                                             MachineEnvironment.SlotParams.SceneVersion);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _gameEnvironment = context.GameEnvironment;
            _slotColumns = context.SlotParams.SlotColumns;
        }

        protected override void PrepareSlot()
        {
            foreach (var anticipator in _gameEnvironment.AnticipatorActivator)
            {
                for (int i = 0; i < _slotColumns; i++)
                {
                    // Each anticipator is stopped on columns 0 up to column count minus one, with
                    // zero for the three remaining arguments.
                    anticipator.Stop(i, 0, 0, 0);
                }
            }
        }
    }
}
