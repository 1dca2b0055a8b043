/*
 * Runs a spin request. It resets the special icon to its default state and sends an extended spin
 * with the bet, slot id, request guid, touch area, multiplier and latest slot mode id. The
 * response then goes through the async spin processor, the last cheat is cleared and the response
 * modifier is applied. The slot mode id arrives as a Slot343ModeIdEvent through the event
 * aggregator. The listener is registered in the constructor and removed in Dispose.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Request;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.AsyncCommunication;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.ReponseModifiers;
using ZALVETIA.Machines.Slot.Slot.Slot340.Frenzy.SpinRequestor;
using ZALVETIA.Machines.Slot.Slot.Slot343.Events;
using ZALVETIA.Machines.Slot.Slot.Slot343.Progress;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.Network.ApiRequests;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot343.SpinRequestor
{
    public class Slot343SpinRequestor:
        ISpinRequestor<SpinResponse>,
        IListener<Slot343ModeIdEvent>,
        IDisposable
    {
        private readonly IRequestGuidManager _requestGuidManager;
        private readonly ISpinFacadeProvider _spinFacadeProvider;
        private readonly ITouchAreaProvider _touchAreaProvider;
        private readonly Shared.Slot.SlotCommon.GameStateMachine.SpinRequestor.IMultiplierDataProvider _multiplierDataProvider;
        private readonly IBetManagerProvider _betManagerProvider;
        private readonly IResponseModifier<SpinResponse> _responseModifier;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IStageHolder _stageHolder;
        private readonly ICurrentSlotIdStorage _machineIdProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly Slot343IconModifier _iconModifier;
        private readonly ISlotAsyncSpinProcessor _slotAsyncSpinProcessor;
        /// <summary>
        /// Last mode id received. It stays 0 until the first Slot343ModeIdEvent and is sent with
        /// each request inside FrenzyExtendedSpinData.
        /// </summary>
        private int _slotModeId;

        public Slot343SpinRequestor(
            ISpinFacadeProvider spinFacadeProvider,
            ITouchAreaProvider touchAreaProvider,
            Shared.Slot.SlotCommon.GameStateMachine.SpinRequestor.IMultiplierDataProvider multiplierDataProvider,
            IBetManagerProvider betManagerProvider,
            IResponseModifier<SpinResponse> responseModifier,
            IResponseProvider<SpinResponse> responseProvider,
            IStageHolder stageHolder,
            ICurrentSlotIdStorage machineIdProvider,
            IRequestGuidManager requestGuidManager,
            IEventAggregator eventAggregator,
            Slot343IconModifier iconModifier,
            ISlotAsyncSpinProcessor slotAsyncSpinProcessor)
        {
            _spinFacadeProvider = spinFacadeProvider;
            _touchAreaProvider = touchAreaProvider;
            _multiplierDataProvider = multiplierDataProvider;
            _betManagerProvider = betManagerProvider;
            _responseModifier = responseModifier;
            _responseProvider = responseProvider;
            _stageHolder = stageHolder;
            _machineIdProvider = machineIdProvider;
            _requestGuidManager = requestGuidManager;
            _eventAggregator = eventAggregator;
            _iconModifier = iconModifier;
            _slotAsyncSpinProcessor = slotAsyncSpinProcessor;
            ((IEventSubscriptionManager)_eventAggregator).AddListener((object)this, null);
        }

        public async Task<SpinResponse> DoRequest()
        {
            // Done before the request, so the special icon starts each spin in its default state
            // whatever the previous one left.
            _iconModifier.SetDefaultState();
            // The request guid is fetched by the "spin" key. This call and the processor call both
            // use the current stage's cancellation token.
            var response = await _spinFacadeProvider.SpinFacade.ExtendedSpinAsync(
                _betManagerProvider.BetManager,
                _machineIdProvider.CurrentSlotId,
                _requestGuidManager.GetOrCreate("spin").ToString(),
                _touchAreaProvider.TouchArea,
                _multiplierDataProvider.GetMultiplier(),
                new FrenzyExtendedSpinData {slotModeId = _slotModeId},
                _stageHolder.CurrentStage.StageCancellationToken);
            
            // ConfigureAwait(false) lets the steps below run without returning to the captured
            // context.
            await _slotAsyncSpinProcessor.DoRequest(response, _stageHolder.CurrentStage.StageCancellationToken)
                .ConfigureAwait(false);

            // Cleared after each request, so a cheat set in the touch area goes out with a single
            // spin.
            _touchAreaProvider.TouchArea.LastCheat = ApiRequest.Cheat.None.Value();
            
            // A null response skips modification and is returned as null.
            if (response != null)
            {
                // Applies the modifier using the response provider's Current value together with
                // the new response.
                _responseModifier.Modify(response, _responseProvider.Current);
            }

            return response;
        }

        public void Handle(Slot343ModeIdEvent message)
        {
            // The new id is used by the next DoRequest, not by one already in flight.
            _slotModeId = message.SlotModeId;
        }

        /// <summary>
        /// Unregisters the listener added in the constructor, so mode events stop reaching this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            ((IEventSubscriptionManager)_eventAggregator).RemoveListener((object) this);
        }
    }
}
