/*
 * During an award zone immediate stop, dims the landed bonus or scatter icon on each regular
 * engine whose reel index is not among the active landing positions. Entering the init game state
 * registers one SlotsStoped handler per regular engine. Leaving the make request state clears the
 * "AwardZoneImmediatelyStop" tag and refreshes the active coin and scatter positions from the
 * award zone data provider. Each reel stop then checks the tag, reads the icon at cell (0,0), and,
 * when dimming applies, stops the engine's animations and sets the icon id plus the configured dim
 * offset. Dispose removes both the engine handlers and the state machine handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Config;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Fsm;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone.Icons
{
    public class Slot417AwardZoneIconsVisibilityProcessor : IDisposable
    {
        private readonly IGameStateMachine<SpinResponse> _stateMachine;
        private readonly IReelEngineHelper _reelEngineHelper;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly AwardZoneDataProvider _awardZoneDataProvider;
        private readonly IGraphicsSlotParams _slotParams;
        private readonly IAwardZoneParams _awardZoneParams;
        /// <summary>
        /// These are reel indexes, compared directly with engine indexes, and they are filled on
        /// each server response; they stay null until the first response.
        /// </summary>
        private List<int> _activeCoins;
        private List<int> _activeScats;
        /// <summary>
        /// One delegate is cached per engine index so that unsubscribing with -= removes the same
        /// delegate instance that += added; a newly created lambda would not match it.
        /// </summary>
        private Dictionary<int, Action> _actionsDict = new Dictionary<int, Action>();

        public Slot417AwardZoneIconsVisibilityProcessor(IGameStateMachine<SpinResponse> stateMachine, IReelEngineHelper reelEngineHelper, ISlotSharedDataStorage sharedDataStorage, AwardZoneDataProvider awardZoneDataProvider, IGraphicsSlotParams slotParams, IAwardZoneParams awardZoneParams)
        {
            _stateMachine = stateMachine;
            _reelEngineHelper = reelEngineHelper;
            _sharedDataStorage = sharedDataStorage;
            _awardZoneDataProvider = awardZoneDataProvider;
            _slotParams = slotParams;
            _awardZoneParams = awardZoneParams;
            foreach (var engineIndex in _awardZoneParams.RegularEnginesIndexes)
            {
                // The foreach variable is captured fresh on each iteration, so each handler
                // carries its own engine index.
                _actionsDict[engineIndex] = () => OnReelStopped(engineIndex);
            }

            _stateMachine.GetInitGame().Entered += OnGameInitEntered;
            _stateMachine.GetMakeRequest().Exited += OnServerResponseReceived;
        }

        private void OnGameInitEntered()
        {
            HandleEngineStopRegistration(true);
        }

        private void OnServerResponseReceived()
        {
            // The tag is cleared on every response, so a value left over from an earlier spin does
            // not affect this spin's reel stops.
            _sharedDataStorage.Clear("AwardZoneImmediatelyStop");
            _activeScats = _awardZoneDataProvider.GetActiveLandingScatPositions();
            _activeCoins = _awardZoneDataProvider.GetActiveLandingCoinsPositions();
        }

        private void OnReelStopped(int reelIndex)
        {
            if (_sharedDataStorage.ContainsTag("AwardZoneImmediatelyStop"))
            {
                // Only cell (0,0) is read, so each regular engine is treated as showing a single
                // icon.
                var stopIconId = _reelEngineHelper.GetEngine(reelIndex).GetStopedIconIndex(0, 0);

                if (ShouldDimIcon(reelIndex, stopIconId))
                {
                    _reelEngineHelper.GetEngine(reelIndex).StopAllAnimations();
                    // For example, with a stop id of 12 and an offset of 100, the engine is forced
                    // to icon 112.
                    _reelEngineHelper.GetEngine(reelIndex).ForceSetIconId(0, 0, stopIconId + _awardZoneParams.IconIdColorToDimOffset);
                }
            }
        }

        private bool ShouldDimIcon(int reelIndex, int iconIndex)
        {
            // && binds tighter than ||, so this reads as (bonus icon and reel not an active coin)
            // or (scatter icon and reel not an active scatter). For example, a bonus icon on reel
            // 5 with _activeCoins {2, 5} is not dimmed. An empty list makes All return true, so
            // every such icon is dimmed.
            return _slotParams.BonusIcons.Any(x => x.IconIndex == iconIndex) && _activeCoins.All(x => x != reelIndex) ||
                   _slotParams.ScatterIcons.Any(x => x.IconIndex == iconIndex) && _activeScats.All(x => x != reelIndex);
        }

        private void HandleEngineStopRegistration(bool register)
        {
            foreach (var reel in _awardZoneParams.RegularEnginesIndexes)
            {
                if (register)
                {
                    _reelEngineHelper.GetEngine(reel).SlotsStoped += _actionsDict[reel];
                }
                else
                {
                    _reelEngineHelper.GetEngine(reel).SlotsStoped -= _actionsDict[reel];
                }
            }
        }

        public void Dispose()
        {
            // Engine handlers are removed and the cache cleared only while engines still exist;
            // the state machine handlers are removed separately.
            if (_reelEngineHelper?.HasEngines == true)
            {
                HandleEngineStopRegistration(false);
                _actionsDict.Clear();
            }

            if (_stateMachine != null)
            {
                _stateMachine.GetInitGame().Entered -= OnGameInitEntered;
                _stateMachine.GetMakeRequest().Exited -= OnServerResponseReceived;
            }
        }
    }
}
