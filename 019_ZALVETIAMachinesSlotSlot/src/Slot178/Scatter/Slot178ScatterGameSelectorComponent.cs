using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V2;
using ZALVETIA.Machines.Slot.ScatterGameSelector;

namespace ZALVETIA.Machines.Slot.Slot.Slot178.Scatter
{
    /// <summary>
    /// Machine 178's scatter pick: a select-scatter mini game (one
    /// of the ids given) opens the feature selection, any other scatter mini game the popup that reveals each button's
    /// re-spins; both go on to the re-spins. The scenes' paths, button count and names are invented.
    /// </summary>
    internal class Slot178ScatterGameSelectorComponent : ScatterGameSelectorComponent
    {
        private const string ScatterScenePath = "slot/popups/scatter/scene.object";
        private const string SelectFeatureScenePath = "slot/popups/select_feature/scene.object";

        private readonly IList<int> _selectScatterMiniGameIds;

        public Slot178ScatterGameSelectorComponent(IList<int> selectScatterMiniGameIds)
        {
            _selectScatterMiniGameIds = selectScatterMiniGameIds;
        }

        protected override IScatterPopup CreateScatterPopup()
        {
            var isSelectFeature = _selectScatterMiniGameIds.Contains(CurrentResponse.miniGameId);
            var dto = new ScatterPopupConfigurationDto
            {
                ScenePath = isSelectFeature ? SelectFeatureScenePath : ScatterScenePath,
                ButtonCount = 3,
                ButtonNamePattern = "item_{0}"
            };
            var totalBet = _gameFeatureManager.TotalFeatureValue;
            var sceneVersion = MachineEnvironment.SlotParams.SceneVersion;
            return isSelectFeature
                ? new Slot178SelectFeatureScatterPopupV2(_scatterGameRequest, _resourceFactory, totalBet, dto, sceneVersion)
                : new Slot178ScatterPopupV2(_scatterGameRequest, _resourceFactory, totalBet, dto, sceneVersion);
        }
    }
}
