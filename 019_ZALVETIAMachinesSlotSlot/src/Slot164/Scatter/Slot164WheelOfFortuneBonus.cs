/*
 * Adapts the Slot134 wheel bonus for this slot: the result comes from the scatter info the
 * response chose, with the response's total win as the progressive prize, and the popup is this
 * slot's double-wheel popup.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot164.Scatter
{
    using ZALVETIA.Machines.Slot.Components.ProgressPanel;
    using ZALVETIA.Machines.Slot.Components.PopupsComponents;
    using ZALVETIA.Machines.Slot.MultiEngine;
    using Evtero;
    using Evtero.Components;
    using Evtero.Scene.V2;
    using Evtero.Scene.V2.Widgets;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;
    using ZALVETIA.Machines.Slot.Slot.Slot141.Scatter;
    using ContentSystem.Scenes;
    using ZALVETIA.Machines.Shared;
    using Slots.Common;
    using ZALVETIA.Machines.Slot.Events;

    internal class Slot164WheelOfFortuneBonus : Slot134WheelOfFortuneBonus
    {
        public Slot164WheelOfFortuneBonus(IEventAggregator eventAggregator) : base(eventAggregator, null)
        {
        }

        protected override SlotBonusResult GetSlotBonusResult(ScatterResponse response)
        {
            // Choose indexes ScatterInfos, so it must be in range for that list.
            var scatterInfo = response.ScatterInfos[response.Choose];
            return new SlotBonusResult()
            {
                ScatterInfo = scatterInfo,
                ProgressivePrize = response.TotalWin
            };
        }

        protected override IWheelOfFortunePopup GetWheelOfFortunePopup(Vector2D scale)
        {
            // The scene gets only the cancellation token, while the popup gets the token source
            // itself.
            var scene = new Slot164WheelOfFortunePopupScene(_cancellationTokenSource.Token);
            return new Slot164WheelOfFortunePopup(ResourceFactory, scale, scene, _cancellationTokenSource, _game, SceneVersion);
        }
    }


}
