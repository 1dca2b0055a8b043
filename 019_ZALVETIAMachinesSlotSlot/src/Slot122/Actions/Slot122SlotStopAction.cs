using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Actions
{
    /// <summary>
    /// Stop action for one engine of the two-engine slot; the engines stop one after another and count their
    /// anticipation icons together through the shared Slot122AnticipationParameter. In free spins a reel that
    /// holds a wild is force-stopped (no anticipation: the stop component's wild feature plays there instead) and
    /// its id goes into the list the engines share (a reading of its callers' names).
    /// </summary>
    internal class Slot122SlotStopAction : SlotStopAction
    {
        private readonly int _engineIndex;
        private readonly Slot122AnticipationParameter _anticipationParameter;
        private readonly List<int> _forceStopReelsIds;
        private readonly List<IconDescr> _wildIcons;
        private readonly bool _isFreeSpins;
        private readonly bool _isLastRotationEngine;

        internal Slot122SlotStopAction(IReadOnlyList<ReelEngine> engines, int engineIndex, List<List<int>> viewReels, ISpinConfig spinConfig,
            IAnticipationConfig anticipationConfig, IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator,
            Slot122AnticipationParameter anticipationParameter, List<int> forceStopReelsIds, List<IconDescr> wildIcons, bool isFreeSpins)
            : base(engines[engineIndex], viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator)
        {
            _engineIndex = engineIndex;
            _anticipationParameter = anticipationParameter;
            _forceStopReelsIds = forceStopReelsIds;
            _wildIcons = wildIcons;
            _isFreeSpins = isFreeSpins;
            // Only the engine that stops last waits for the slot and shuts off the shared spin sounds.
            _isLastRotationEngine = MultiEngineUtils.IsLastRotationEngine(engines, engineIndex);
        }

        protected override AbstractIntervalAction Build()
        {
            ResetAnticipation();
            // This engine's anticipation icons join the attempts the engines count together.
            _anticipationParameter.SetTottalSuccessAttempts(_engineIndex, ViewReels, AnticipationConfig);
            // A reel that shows a progressive icon stops with the progressive's sound.
            var progressiveStopSound = (Sounds as Slot122AnticipatorsReelSoundModel)?.GetProgressiveReelStopSound();
            var stops = new List<AbstractIntervalAction>
            {
                new Slot122ReelStopSoundAction(Engine, Sounds.GetStopReelSound(), progressiveStopSound ?? Sounds.GetStopReelSound(), ViewReels)
            };
            for (var reel = 0; reel < Engine.ReelConfig.ReelCount; reel++)
            {
                var param = CollectParams(reel);
                stops.Add(CreateReelStopAction(reel, param));
                stops.Add(param.DisableAnticipatorAction);
            }

            if (_isLastRotationEngine)
            {
                stops.AddRange(CreateSlotStoppedActions());
            }

            return new SeriesAction(stops);
        }

        /// <summary>The icons the reels before this one hold, on this engine and the engines stopped before it.</summary>
        protected override int[] CalculateSuccessAttempts(int reel)
        {
            var shared = _anticipationParameter.GetSuccessAttempts(_engineIndex, reel);
            var successAttempts = new int[AnticipationConfig.AnticipationIcons.Length];
            for (var index = 0; index < successAttempts.Length && index < shared.Length; index++)
            {
                successAttempts[index] = shared[index];
            }

            return successAttempts;
        }

        protected override bool CollectAnticipationParams(int reel, int index, int[] successAttempts, ref bool accelerate, ref bool showAnticipator)
        {
            if (!IsForceStopped(reel))
            {
                return base.CollectAnticipationParams(reel, index, successAttempts, ref accelerate, ref showAnticipator);
            }

            // A force-stopped reel still counts its icons, but neither speeds up nor shows the anticipation.
            var noAcceleration = false;
            var noAnticipator = false;
            return base.CollectAnticipationParams(reel, index, successAttempts, ref noAcceleration, ref noAnticipator);
        }

        protected override bool IsLose(bool hasReel, bool hasIcon, int index, int minIconForWin, int[] successAttempts)
        {
            // A reel that exists but lacks the icon locks the icon for all the engines.
            _anticipationParameter.TrySetLocked(index, hasReel && !hasIcon);
            return base.IsLose(hasReel, hasIcon, index, minIconForWin, successAttempts) && _anticipationParameter.IsLocked(index);
        }

        protected override void CheckToAddStopAnticipatiors(int index, bool isLocked, int[] successAttempts, List<AbstractIntervalAction> disableActions)
        {
            // This engine's anticipators replace its earlier entry; on the icon's first lock every engine's stop.
            _anticipationParameter.StopAttemptsActivators[Engine] = StopAnticipatorForIndex(index, successAttempts[index]).ToList();
            if (!IsLocked[index] && isLocked)
            {
                IsLocked[index] = true;
                foreach (var activators in _anticipationParameter.StopAttemptsActivators.Values)
                {
                    disableActions.AddRange(activators);
                }
            }
        }

        protected override AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {
            // A reel whose icons still count for the anticipation across the engines plays its icon's landing.
            var iconAnticipate = !IsForceStopped(reel) && _anticipationParameter.IsIconAnticipate(ViewReels[reel], reel, _engineIndex);
            return new Slot122SingleReelStopAction(Engine, reel, ViewReels[reel], parameters.Delay, parameters.ShowAnticipator, AnticipationConfig,
                parameters.AddAccelerationFromNextReel, Sounds, AnticipatorActivator, iconAnticipate);
        }

        /// <summary>In free spins, a reel with a wild: recorded once in the engines' shared list.</summary>
        private bool IsForceStopped(int reel)
        {
            if (!_isFreeSpins || !Slot122Helper.CheckFeatureForReel(ViewReels[reel], _wildIcons))
            {
                return false;
            }

            if (!_forceStopReelsIds.Contains(reel))
            {
                _forceStopReelsIds.Add(reel);
            }

            return true;
        }
    }
}
