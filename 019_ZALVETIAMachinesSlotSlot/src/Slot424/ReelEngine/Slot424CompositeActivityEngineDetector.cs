/*
 * Decides whether one dynamic reel engine shows outside the re-spins. It stands down whenever the
 * injected re-spin detector is active. Otherwise it holds when the icon count for its reel equals
 * the count this engine was built for. That count comes from the latest spin answer, or from the
 * start-game answer while no spin answer exists. Any failure is logged as a base-game feature
 * error and cancels the slot.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using Slots.Common.Analytics.EventStreaming;

using static ZALVETIA.Machines.Slot.Events.SlotEvents;
namespace ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine
{
    public class Slot424CompositeActivityEngineDetector : IActivityEngineDetector
    {
        private readonly IFeaturesErrorsEventStream _featuresErrorsEventStream;
        private readonly Slots.Common.IEventAggregator _eventAggregator;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startModel;
        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;
        private readonly IActivityEngineDetector _reSpinDetector;
        private readonly IActivityEngineDetector[] _innerDetectors;

        private bool _isActiveOnAny;

        public DynamicReelIndex ReelIndex { get; }

        public Slot424CompositeActivityEngineDetector(int reelId, int linesCount, 
            IFeaturesErrorsEventStream featuresErrorsEventStream, Slots.Common.IEventAggregator eventAggregator, 
            IResponseProvider<Slot424MaasStartGameModel> startModel, IResponseProvider<Slot424MaasSpinModel> spinModel,
            IActivityEngineDetector reSpinDetector, params IActivityEngineDetector[] innerDetectors)
        {
            // ReelId picks the entry read from IconsCountByReelPosition, and IconsCountOnReel is
            // the height compared against that entry.
            ReelIndex = new DynamicReelIndex(reelId, linesCount);
            _featuresErrorsEventStream = featuresErrorsEventStream;
            _eventAggregator = eventAggregator;
            _startModel = startModel;
            _spinModel = spinModel;
            _reSpinDetector = reSpinDetector;
            _innerDetectors = innerDetectors;
        }

        public Slot424CompositeActivityEngineDetector ActiveOnAny(bool onAny)
        {
            _isActiveOnAny = onAny;
            return this;
        }

        public bool IsActive(List<List<int>> viewReels, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
        {
            try
            {
                // Re-spin engines take over while that detector is true, so this engine reports
                // inactive then, whatever the icon counts say.
                if (_reSpinDetector.IsActive(viewReels, current, previous))
                {
                    return false;
                }

                // Once a spin answer exists its heights win over the start-game answer. For
                // example, with IconsCountByReelPosition [6,5,4,3,5], a detector with ReelId 1 is
                // active only if its IconsCountOnReel is 5.
                if (_spinModel.Current != null)
                {
                    return _spinModel.Current.WaysCountInfoModel.IconsCountByReelPosition[ReelIndex.ReelId] ==
                           ReelIndex.IconsCountOnReel;
                }

                return _startModel.Current.WaysCountInfoModel.IconsCountByReelPosition[ReelIndex.ReelId] ==
                       ReelIndex.IconsCountOnReel;
            }
            catch (System.Exception e)
            {
                _featuresErrorsEventStream.LogFeatureError(GameErrorsEventType.Slot_Feature_Error_Base_Game, e.Message, e);
                // After the error is logged the slot is cancelled, and the method falls through to
                // return false.
                _eventAggregator.SendMessage<SlotCanceled>();
            }

            return default;
        }
    }
}
