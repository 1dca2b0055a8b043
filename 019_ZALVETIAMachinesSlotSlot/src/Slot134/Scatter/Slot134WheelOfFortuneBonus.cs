using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    /// <summary>
    /// A wheel of fortune bonus: its popup (the machine's own) is loaded for the round's total bet and shown over the
    /// game; the wheel turns, the scatter request brings the server's sector, the wheel stops on it and the bonus ends
    /// with that sector's prize (134's own popup by default). A cancelled round, or an answer without sectors, ends as cancelled.
    /// </summary>
    public class Slot134WheelOfFortuneBonus : SlotBonus
    {
        protected readonly IWheelOfFortuneConfig _slotConfig;
        protected CancellationTokenSource _cancellationTokenSource;
        private IWheelOfFortunePopup _popup;

        public Slot134WheelOfFortuneBonus(IEventAggregator eventAggregator, IWheelOfFortuneConfig slotConfig)
            : base(eventAggregator)
        {
            _slotConfig = slotConfig;
        }

        /// <summary>The round's popup, made for the slot's scale and loaded for the bet.</summary>
        public virtual async Task SetRoundParametersAsync(GameFeatureManager betManager, Vector2D scale, CancellationTokenSource cancellationTokenSource)
        {
            _cancellationTokenSource = cancellationTokenSource;
            _popup = GetWheelOfFortunePopup(scale);
            await _popup.LoadAsync(betManager.TotalFeatureValue);
        }

        /// <summary>The popup is shown over the game (the slot's popups show it).</summary>
        public Task ShowAsync()
        {
            return _popup.ShowAsync(showEvent => _eventAggregator.SendMessageAsync(showEvent));
        }

        public override async Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            var selection = await _popup.StartRotateAsync();
            var response = await MinigameRequestor.SendScatterRequestAsync(selection);
            if (response?.ScatterInfos == null)
            {
                throw new OperationCanceledException("Server scatter response is null!");
            }

            await _popup.StopRotateAsync(response);
            CleanResources();
            return GetSlotBonusResult(response);
        }

        /// <summary>The sector the server chose, and its coins.</summary>
        protected virtual SlotBonusResult GetSlotBonusResult(ScatterResponse response)
        {
            return new SlotBonusResult
            {
                ScatterInfo = response.ScatterInfos[response.Choose],
                ProgressivePrize = response.ProgressivePrize
            };
        }

        /// <summary>Machine 134's own popup over its scene, for the wheel's coins multipliers.</summary>
        protected virtual IWheelOfFortunePopup GetWheelOfFortunePopup(Vector2D scale)
        {
            return new Slot134WheelOfFortunePopup(_game, ResourceFactory, scale, new Slot134WheelOfFortunePopupScene(_slotConfig),
                _cancellationTokenSource, SceneVersion);
        }

        /// <summary>The round's popup goes.</summary>
        public virtual void CleanResources()
        {
            _popup?.Dispose();
            _popup = null;
        }
    }
}
