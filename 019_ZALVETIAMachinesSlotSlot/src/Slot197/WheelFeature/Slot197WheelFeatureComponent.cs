/*
 * Drives the wheel feature panel. It maps each wheel prize in a spin response to a configured
 * feature item, shifts the panel on new spins and collects won prizes through the detector.
 * Shifting happens only when the previous spin left no respins or free spins. At game end it
 * re-reads the server state, waits for the end message's awaiter and rebuilds the panel. When the
 * free-spins start popup closes, it rebuilds from the response last stored by the end handler or
 * by a ResponseUpdated message, then puts the first visible prize back to its default state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.CommonInterfaces;
using ZALVETIA.Machines.Slot.Components.RandomFeature;
using ZALVETIA.Machines.Slot.Components.RandomFeature.Holder;
using ZALVETIA.Machines.Slot.Components.RandomFeature.Panel;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.SoundEvents;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using RandomFeatureType = Slots.Common.API.Model.Machine.RandomFeatureType;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    internal class Slot197WheelFeatureComponent : RandomFeatureComponent<IWheelFeatureItem>,
        IListener<StartFreeSpinsClose>, IListener<Slot197Events.ResponseUpdated>, IListener<End>
    {
        private readonly IStateRequestHelper _requestHelper;
        private readonly IPrizeStateHelper _stateHelper;
        /// <summary>
        /// Holds the last response from the end handler or a ResponseUpdated message; while it is
        /// null, closing the popup only hides the first prize.
        /// </summary>
        private SpinResponse _response;

        public Slot197WheelFeatureComponent(RandomFeatureConfig<IWheelFeatureItem> config,
            IRandomFeatureDetector<IWheelFeatureItem> detector, IStateController<IWheelFeatureItem> stateController,
            IRandomFeatureHolderFactory<IWheelFeatureItem> holderFactory, IStateRequestHelper requestHelper,
            IPrizeStateHelper stateHelper) : base(config, detector, stateController, holderFactory)
        {
            _requestHelper = requestHelper;
            _stateHelper = stateHelper;
        }

        #region Controller

        /// <summary>
        /// True on the first spin, when there is no previous response; false while the previous
        /// spin still had respins or free spins, so OnMakeRequest leaves the panel unshifted during
        /// those.
        /// </summary>
        protected override bool IsShiftAllowed =>
            PreviousResponse == null || (PreviousResponse.ReSpinCount == 0 && PreviousResponse.FreeSpins.Count == 0);

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.InitGame.ParamedEntered += OnInitGame;
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            // GameStateMachine may be null here, so the handler is detached only when it exists.
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnInitGame;
            }

            base.Unsubscribe();
        }

        private void OnInitGame(SpinResponse current, SpinResponse previous)
        {
            // Entering a game that already has free spins pending hides the first prize.
            if (current.FreeSpins.Count > 0)
            {
                HideFirstPrize();
            }
        }

        private void OnFreeSpinsPopupClosed()
        {
            if (_response != null)
            {
                ResetPanel(_response);
            }

            HideFirstPrize();
        }

        private async Task<SpinResponse> GetStateAsync()
        {
            var response = await _requestHelper.GetStateAsync();

            // The server's features replace the current ones only when both sides have a feature
            // list; the current response is returned either way, possibly unchanged.
            if (CurrentResponse?.Features != null && response?.Features != null)
            {
                CurrentResponse.Features = response.Features.ToList();
            }

            return CurrentResponse;
        }

        #endregion

        protected override IRandomFeatureIconSubstitutor<IWheelFeatureItem> GetIconSubstitutor()
        {
            return new NullRandomFeatureIconSubstitutor<IWheelFeatureItem>();
        }

        protected override IList<IWheelFeatureItem> GetFeatureList(SpinResponse response)
        {
            return response.GetWheelFeature().Select(InitialFeatureData).ToList();
        }

        private IWheelFeatureItem InitialFeatureData(WheelPrize prize)
        {
            // First throws if no configured feature matches the type the helper maps the prize to.
            return _featureConfig.Features.First(f => f.FeatureType == _stateHelper.GetFeatureTypeForWheelPrize(prize));
        }

        protected override IList<IWheelFeatureItem> GetIncomingFeatures()
        {
            // Only the first EverySpinTurnoverCount items of the current set enter the panel on a
            // shift.
            return _stateController.CurrentSet.Take(_featureConfig.EverySpinTurnoverCount).ToList();
        }

        protected override IList<IWheelFeatureItem> GetVisibleFeatures()
        {
            return _stateController.CurrentSet;
        }

        protected override IRandomFeaturePanel<IWheelFeatureItem> CreatePanel()
        {
            return new Slot197WheelFeaturePanel(MachineEnvironment, _actionLauncher, _featureConfig, _holderFactory,
                500, _stateHelper);
        }

        protected override Task SubstituteIconsAsync(RandomFeatureTriggerInfo<IWheelFeatureItem> info,
            IRandomFeatureHolder<IWheelFeatureItem> holder)
        {
            return Task.FromResult(0);
        }

        private void HideFirstPrize()
        {
            // The item at the queue's start index is the first visible prize; posting "default"
            // returns its scene object to the default state.
            int curIndex = _panel.FeatureQueue.ItemsStartIndex;
            _panel.FeatureQueue.Items[curIndex].SceneObject.PostStateMachineEvent("default");
        }

        private void ResetPanel(SpinResponse response)
        {
            // The state controller is reset before features are reloaded, so UpdateFeatures starts
            // from a reset set and the panel is initialized from it.
            _stateController.Reset();
            UpdateFeatures(response);
            _panel.Initialize(GetVisibleFeatures());
        }

        protected override void OnMakeRequest(SpinResponse current, SpinResponse previous)
        {
            if (current == null)
            {
                return;
            }

            if (IsShiftAllowed)
            {
                UpdateFeatures(current);
                _panelShiftTask = _panel.ShiftAsync(GetIncomingFeatures());
            }

            // Detected features are added for every non-null response, even when the shift was
            // skipped.
            _currentSpinFeatureResults.AddRange(_featureDetector.DetectFeatures(current));
        }

        public async void Handle(End message)
        {
            try
            {
                // The state request is made before waiting on the end message's awaiter;
                // cancellation in either step is swallowed, and the panel is then not reset.
                _response = await GetStateAsync();
                await message.Awaiter;
                ResetPanel(_response);
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void Handle(StartFreeSpinsClose message)
        {
            OnFreeSpinsPopupClosed();
        }

        public void Handle(Slot197Events.ResponseUpdated message)
        {
            _response = message.Response;
        }
    }
}
