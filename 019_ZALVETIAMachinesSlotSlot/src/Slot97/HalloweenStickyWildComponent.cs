/*
 * Turns the positions listed in SpinResult.restoredIconsIndexes into sticky wild entities on the
 * reels. When the request state exits, or free-spin recovery is entered, ProcessWildIcons collects
 * the positions without a sticky entity and flags a run. Run then animates those cells, waits for
 * the animation, and creates sticky wild entities there, sending PopupIsOpened before and
 * PopupIsClosed after. Recovery instead creates the entities at once through the recovery
 * transition action, and the end of free spins removes all sticky entities. _stickyIcons and
 * _isNeedRun carry the state from the handlers to Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenStickyWildComponent : StickyIconComponent, IRunnerComponent
    {
        private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;
        private readonly int _stickyIcon;
        private readonly int[] _simpleIcons;

        /// <summary>
        /// A cell that already has a sticky entity keeps its ViewReels value only when it equals
        /// this icon id.
        /// </summary>
        private const int LONG_ICON_INDEX = 14;
        /// <summary>
        /// This icon's empty-named animation sets the wait in Run, and its sound plays when the
        /// sticky animation starts.
        /// </summary>
        private const int ORDINARY_WILD_INDEX = 2;

        private GameEnvironment _gameEnvironment;
        private List<IconIndex> _stickyIcons;
        private IGraphicsSlotParams _slotParams;
        private int _animationDuration;
        /// <summary>
        /// Set by ProcessWildIcons when a new position is found and cleared by Run and
        /// RecoveryWilds, so one processed result animates at most once.
        /// </summary>
        private bool _isNeedRun = false;
        private readonly Random _random = new Random();

        public HalloweenStickyWildComponent(
            int stickyIcon,
            List<int> simpleIcons,
            HalloweenFreeSpinStateProvider freeSpinStateProvider)
        {
            _stickyIcon = stickyIcon;
            _freeSpinStateProvider = freeSpinStateProvider;
            _simpleIcons = simpleIcons.ToArray();
        }

        public override void Load(LoadContext context)
        {
            _gameEnvironment = context.GameEnvironment;
            _slotParams = context.SlotParams;
        }

        public override void Initialize()
        {
            // Reads _gameEnvironment, so Load must run first; the duration comes from the action
            // stored under the empty-string key.
            _animationDuration = (int)
                _gameEnvironment.IconModel.Icon(ORDINARY_WILD_INDEX)
                    .GetActions()[string.Empty].DurationInMilliseconds;
        }

        public override void Subscribe()
        {
            GameStateMachine.MakeRequest.ParamedExited += MakeRequestOnParamedEntering;
            GameStateMachine.FreeSpinRecovery.Entered += FreeSpinRecoveryOnParamedEntered;

            _freeSpinStateProvider.EndFreeSpin += OnEndFreeSpin;
        }

        public override void Unsubscribe()
        {
            // Only the state machine handlers are guarded by the null check; the free-spin
            // provider is always unsubscribed.
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedExited -= MakeRequestOnParamedEntering;
                GameStateMachine.FreeSpinRecovery.Entered -= FreeSpinRecoveryOnParamedEntered;
            }

            _freeSpinStateProvider.EndFreeSpin -= OnEndFreeSpin;
        }

        private void FreeSpinRecoveryOnParamedEntered()
        {
            _stickyIcons = ProcessWildIcons();
            // During recovery the wilds are created without animation when the transition action
            // runs, and RecoveryWilds clears the run flag so Run does nothing.
            GameStateMachine.FreeSpinRecoveryToFreeSpin.Action = new FuncIntervalAction(RecoveryWilds);
        }

        private void MakeRequestOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            _stickyIcons = ProcessWildIcons();
        }

        private void OnEndFreeSpin()
        {
            _gameEnvironment.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            // With nothing flagged, Run returns before calling AddRef, so the awaiter is left
            // untouched.
            if (!_isNeedRun)
            {
                return;
            }
            _isNeedRun = false;
            
            ((IEventPublisher)MachineEnvironment.EventAggregator).SendMessage<SlotEvents.PopupIsOpened>(null);
            // AddRef holds the awaiter until Release, after the wait and the entity creation, so
            // the caller's wait covers the whole animation.
            awaiter.AddRef();

            var reelEngine = _gameEnvironment.ReelEngine;

            foreach (var icon in _stickyIcons)
            {
                // Cells that already have a sticky entity are skipped; the check uses
                // icon.DrawableIndex, which ProcessWildIcons sets to _stickyIcon.
                if (IsRunSticky(reelEngine, icon))
                {
                    var entity = reelEngine.GetStopedEntity(icon.Reel, icon.Line);
                    _gameEnvironment.ReelEngine.StartAnimation(entity, string.Empty);
                }
            }

            _gameEnvironment.ReelEngine.IconModel.GetIconSound(ORDINARY_WILD_INDEX)?.Play();
            
            await GameTimer.Wait(_animationDuration);

            // The second pass checks each cell again, so a cell that gained a sticky entity during
            // the wait gets no duplicate.
            foreach (var icon in _stickyIcons)
            {
                if (IsRunSticky(reelEngine, icon))
                {
                    var entity = reelEngine.GetStopedEntity(icon.Reel, icon.Line);
                    reelEngine.StopAnimation(entity, string.Empty);

                    reelEngine.CreateStickyWildIconEntity(icon.Reel, icon.Line, _stickyIcon);
                }
            }
            
            ((IEventPublisher)MachineEnvironment.EventAggregator).SendMessage<SlotEvents.PopupIsClosed>(null);
            awaiter.Release();
        }

        private static bool IsRunSticky(ReelEngine reelEngine, IconIndex icon)
        {
            // Returns true when the cell has no sticky entity for the given drawable index.
            return reelEngine.GetStickyIconEntity(icon.Reel, icon.Line, icon.DrawableIndex) == null;
        }

        private void RecoveryWilds()
        {
            foreach (var icon in _stickyIcons)
            {
                if (IsRunSticky(_gameEnvironment.ReelEngine, icon))
                {
                    _gameEnvironment.ReelEngine.CreateStickyWildIconEntity(
                        icon.Reel,
                        icon.Line,
                        _stickyIcon);
                }
            }
            _isNeedRun = false;
        }

        private List<IconIndex> ProcessWildIcons()
        {
            var stickyIcons = new List<IconIndex>();

            // A null list gives an empty result and leaves _isNeedRun as it was.
            if (SpinResult.restoredIconsIndexes != null)
            {
                foreach (var iconIdx in SpinResult.restoredIconsIndexes)
                {
                    var column = iconIdx % _slotParams.SlotColumns;
                    var line = iconIdx / _slotParams.SlotColumns;
                    // New positions are queued for animation. For cells already sticky, the
                    // current response's ViewReels value becomes a random entry of _simpleIcons,
                    // which needs at least one entry.
                    if (_gameEnvironment.ReelEngine.GetStickyIconEntity(column, line, _stickyIcon) == null)
                    {
                        stickyIcons.Add(new IconIndex(column, line, _stickyIcon));
                        _isNeedRun = true;
                    }
                    else if (GameStateMachine.Stop.CurrentResponse.ViewReels[column][line] != LONG_ICON_INDEX)
                    {
                        GameStateMachine.Stop.CurrentResponse.ViewReels[column][line] =
                        _simpleIcons[_random.Next(_simpleIcons.Length)];
                    }
                }
            }

            return stickyIcons;
        }
    }
}
