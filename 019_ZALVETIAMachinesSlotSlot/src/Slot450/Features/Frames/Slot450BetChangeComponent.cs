/*
 * Reprocesses sticky frame icons when the bet is changed from settings, then returns the spin
 * footer to its idle state. Subscribe registers the component for BetChanged events with the event
 * aggregator, and Unsubscribe removes it before base teardown. The component remembers the feature
 * manager's total from the last reprocess, so repeated events with an unchanged total do nothing.
 * Reprocessing is skipped while free spins are being recovered.
 */
using System;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Processors;
using Slots.Common;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames
{
    public class Slot450BetChangeComponent :
        SlotComponent, IListener<BetChanged>
    {
        /// <summary>
        /// Total feature value seen at the last reprocess; it starts at zero, so the first settings
        /// change with a nonzero total always reprocesses.
        /// </summary>
        private long _totalFeatureValue;

        private readonly IEventAggregator _eventAggregator;
        private readonly ISlot450StickyIconProcessor _stickyIconProcessor;
        private readonly GameFeatureManager _featureManager;
        private readonly IStageHolder _stageHolder;
        private readonly ISpinStopFooter _footer;
        private readonly ICondition _isFreeSpinsRecovery;

        public Slot450BetChangeComponent(
            IEventAggregator eventAggregator,
            ISlot450StickyIconProcessor stickyIconProcessor,
            GameFeatureManager featureManager,
            IStageHolder stageHolder,
            ISpinStopFooter footer,
            IConditionProvider conditionProvider)
        {
            _eventAggregator = eventAggregator;
            _stickyIconProcessor = stickyIconProcessor;
            _featureManager = featureManager;
            _stageHolder = stageHolder;
            _footer = footer;
            _isFreeSpinsRecovery = conditionProvider.GetCondition<ICondition>("IsFreeSpinsRecovery");
        }

        public override void Subscribe()
        {
            base.Subscribe();
            // Registered after base.Subscribe, and removed before base.Unsubscribe, so listening
            // is nested inside the base lifetime.
            _eventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            _eventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        public async void Handle(BetChanged message)
        {
            try
            {
                // Example: if the stored total is 500 and the manager still reports 500, a
                // settings bet change returns here without redrawing; changes from any source
                // other than Settings are ignored as well.
                if (_isFreeSpinsRecovery.IsSatisfied() ||
                    message.BetUpdateSource != BetUpdateSource.Settings ||
                    _totalFeatureValue == _featureManager.TotalFeatureValue)
                    return;

                // Taken from the current stage so the processing is cancelled together with that
                // stage.
                var token = _stageHolder.CurrentStage.StageCancellationToken;

                // Stored before the await, so a second BetChanged with the same total that arrives
                // during processing returns early.
                _totalFeatureValue = _featureManager.TotalFeatureValue;
                await _stickyIconProcessor.ProcessStickyIconsAsync(token, true);
                // Reached only after processing completes; if processing throws, this step is
                // skipped and the exception is discarded below.
                _footer.ToIdleSpin();
            }
            catch (Exception)
            {
            }
        }
    }
}
