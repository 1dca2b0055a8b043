/*
 * Runs a scatter popup that marks the selected game as a re-spin when the response is parsed. It
 * raises Finished as soon as the base selection completes, with no animation, delay or reordering
 * of scatter infos.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V2;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using Slots.Common.Machines;
using ScatterResponse = ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot178.Scatter
{
    internal class Slot178SelectFeatureScatterPopupV2 : AbstractScatterPopup
    {
        public Slot178SelectFeatureScatterPopupV2(ScatterGameRequestAsync scatterGameRequest,
            IResourceFactory resourceFactory, long totalBet, ScatterPopupConfigurationDto dto, SceneVersion sceneVersion)
            : base(scatterGameRequest, resourceFactory, totalBet, dto, sceneVersion)
        {
        }

        protected override async Task OnButtonSelected(int index)
        {
            await base.OnButtonSelected(index);
            Finished.Invoke(_gameSelected);
        }

        protected override void ParseResponse(ScatterResponse response)
        {
            // The response's scatter infos are left in the order they arrived.
            _gameSelected.Type = FeaturedType.ReSpin;
        }
    }
}
