/*
 * Runs the wheel of fortune bonus from a server scatter response. The response is fetched first
 * because GetWheelOfFortunePopup reads it and stores the popup in _initPopup. That field must be
 * set by the time the subscription after the base setup runs. Run spins the wheel, stops it on the
 * response, cleans up and turns the chosen scatter info into a bonus result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Scatter
{
    internal class Slot177WheelOfFortuneBonus : Slot134WheelOfFortuneBonus
    {
        protected const string ScatterHolder = "scatter_holder";

        private IWheelOfFortuneClickedPopup _initPopup;
        private ScatterResponse _response;

        /// <summary>
        /// Inside this class the event name reads its current handler list. The popup therefore
        /// receives the handlers attached at the moment of subscription, not ones added later.
        /// </summary>
        public event Action OnButtonClicked;

        public Slot177WheelOfFortuneBonus(IEventAggregator eventAggregator, IWheelOfFortuneConfig slotConfig, List<int> bonusIds)
            :base(eventAggregator, slotConfig)
        {
            BonusIds = bonusIds;
        }

        public override async Task SetRoundParametersAsync(GameFeatureManager betManager, Vector2D scale, System.Threading.CancellationTokenSource cancellationTokenSource)
        {
            _response = await MinigameRequestor.SendScatterRequestAsync();
            // A null response or a missing ScatterInfos ends setup with OperationCanceledException
            // before the base setup runs, so no popup is built.
            if (_response?.ScatterInfos == null)
            {
                throw new OperationCanceledException("Server scatter response is null!");
            }
            await base.SetRoundParametersAsync(betManager, scale, cancellationTokenSource);
            _initPopup.OnButtonClicked += OnButtonClicked;
        }

        public override async Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            await _initPopup.StartRotateAsync();
            await _initPopup.StopRotateAsync(_response);
            // Cleanup comes before the result is built. This is fine because the result reads only
            // _response, a private field that cleanup leaves in place.
            CleanResources();
            return GetSlotBonusResult(_response);
        }

        protected override SlotBonusResult GetSlotBonusResult(ScatterResponse response)
        {
            // Choose is an index into ScatterInfos. For example, Choose 2 returns the entry
            // ScatterInfos[2] as the scatter info.
            var info = response.ScatterInfos[response.Choose];
            return new SlotBonusResult
            {
                ScatterInfo = info,
                ProgressivePrize = response.ProgressivePrize,
                IsJackpotWon = response.JackpotWon
            };
        }

        protected override IWheelOfFortunePopup GetWheelOfFortunePopup(Vector2D scale)
        {
            var scene = new Slot177WheelOfFortunePopupScene(_response.ScatterInfos, _response.JackpotWon);
            return _initPopup = new Slot177WheelOfFortunePopup(_game, ResourceFactory, scale, scene, _cancellationTokenSource, SceneVersion);
        }

        public override void CleanResources()
        {
            // This guard covers cleanup when no popup was ever built, for example when setup threw
            // on a null response.
            if (_initPopup != null)
            {
                _initPopup.OnButtonClicked -= OnButtonClicked;
            }

            base.CleanResources();
        }
    }
}
