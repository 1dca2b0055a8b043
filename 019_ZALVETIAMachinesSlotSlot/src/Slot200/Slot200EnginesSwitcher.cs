/*
 * Switches the machine between its regular reel engine (index 0) and the re-spin engines listed in
 * Slot200Constants.RespinsEngines, and drives the animations around each switch. Subscribe hooks
 * the state machine's re-spin recovery, free-spin recovery and make-request states and the
 * reel-stop event of engine 3, then activates the regular engine. Run compares the re-spin counts
 * of the current and previous responses. On a start it plays the intro, activates re-spins and
 * restarts the spin; if the reel-stop handler stored a count-update task, it awaits that; on a
 * finish it restores the main slot. The _isRecovery flag is set by recovery and cleared by a
 * normal start, and is passed on when the view reels are copied back to the main engine.
 */
using System;
using System.Linq;
using Evtero.Ext;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.RespinsSlot;
using ZALVETIA.Machines.Slot.Slot.Slot200.Monopoly;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    internal class Slot200EnginesSwitcher : ListenerSlotComponent<SpinResult, RespinsStateMachine<SpinResponse>>, 
        IListener<Start>, IListener<End>, IRunnerComponent
    {
        /// <summary>
        /// Milliseconds Run waits after starting the re-spin intro before it switches engines,
        /// while the intro keeps playing.
        /// </summary>
        private const int DelayBeforeSwitchingScene = 1000;
        /// <summary>
        /// Milliseconds between starting the re-spin win popup and clearing the sticky icons when
        /// returning to the main slot.
        /// </summary>
        private const int DelayBeforeSwitchingIcons = 200;
        private readonly IRespinAnimation _animator;
        private readonly IHotspotAnimation _hotspotAnimator;
        private readonly IStikyIconAnimator _stikyIconAnimator;
        private readonly ISlot200ViewReelsProcessor _viewReelsProcessor;
        private MultiEngineMachineEnvironment _multiEnvironment;
        private bool _isRecovery;
        /// <summary>
        /// Set by OnLastLineReelStoped on a renewal. Run awaits it once and then clears it, and
        /// this branch is checked before the finish branch.
        /// </summary>
        private Task _updateCountTask;

        public Slot200EnginesSwitcher(
            IRespinAnimation animator,
            IHotspotAnimation hotspotAnimator,
            IStikyIconAnimator stikyIconAnimator,
            ISlot200ViewReelsProcessor viewReelsProcessor)
        {
            _animator = animator;
            _hotspotAnimator = hotspotAnimator;
            _stikyIconAnimator = stikyIconAnimator;
            _viewReelsProcessor = viewReelsProcessor;
        }

        /// <summary>
        /// Example: previous 0 and current 3 is a start and also a renewal; previous 1 and current
        /// 0 is a finish; previous 1 and current 3 is a renewal; previous 3 and current 2 is none
        /// of these.
        /// </summary>
        public bool IsStarts => RespinsCount > 0 && PreviousRespinsCount == 0;
        public bool IsFinished => RespinsCount == 0 && PreviousRespinsCount > 0;
        public bool IsRenewed => RespinsCount > 0 && RespinsCount >= PreviousRespinsCount;
        private int RespinsCount => CurrentResponse.ReSpinCount;
        private int PreviousRespinsCount => PreviousResponse.ReSpinCount;

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.RespinsRecovery.Entering += OnRespinsRecovery;
            GameStateMachine.FreeSpinRecovery.ParamedEntered += FreeSpinRecoveryParamedEntered;
            GameStateMachine.MakeRequest.Entering += OnMakeRequest;
            
            // The explicit cast throws InvalidCastException unless the environment is a
            // MultiEngineMachineEnvironment.
            _multiEnvironment = (MultiEngineMachineEnvironment)MachineEnvironment;
            _multiEnvironment.MultiReelEngines.ReelEngines[3].ReelStoped += OnLastLineReelStoped;
            // The slot starts on its regular engine (the re-spins' start or recovery switches to the re-spin engines).
            ChangeEngineState(true);
        }

        

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.RespinsRecovery.Entering -= OnRespinsRecovery;
                GameStateMachine.FreeSpinRecovery.ParamedEntered -= FreeSpinRecoveryParamedEntered;
                GameStateMachine.MakeRequest.Entering -= OnMakeRequest;
            }

            // Relies on Subscribe having run, since _multiEnvironment is only assigned there.
            _multiEnvironment.MultiReelEngines.ReelEngines[3].ReelStoped -= OnLastLineReelStoped;

            base.Unsubscribe();
        }

        public void Handle(Start message)
        {
            _animator.SetFreeSpinBg();
            _animator.DisableMonopolyButton();
        }

        public void Handle(End message)
        {
            _animator.SetRegularSpinBg();
            _animator.EnableMonopolyButton();
            _animator.EnableQuests();
        }

        /// <summary>
        /// The branches are tried in order, so at most one runs per call. Each branch takes a
        /// reference on the awaiter before awaiting and releases it afterwards, so whoever waits on
        /// the awaiter waits for the animations.
        /// </summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            if (IsStarts)
            {
                awaiter.AddRef();
                _isRecovery = false;
                _hotspotAnimator.HideBoth();
                _animator.SetCount(RespinsCount);
                var showRespinsTask = _animator.ShowRespinsAsync();
                // Engines are switched partway through the intro, and the intro task is awaited
                // only after the sticky icons are placed.
                await Task.Delay(DelayBeforeSwitchingScene);
                ActivateRespins();
                _stikyIconAnimator.StickDimmedIcons(CurrentResponse.ViewReels);
                await showRespinsTask;
                awaiter.Release();
                MachineEnvironment.EventAggregator.SendMessage(new ZALVETIA.Machines.Slot.Events.RespinEvents.Start());
                // Stopping and then spinning again makes the next spin run with the re-spin
                // engines already active.
                GameStateMachine.DoStop();
                GameStateMachine.DoSpin();
            }
            else if (_updateCountTask != null)
            {
                awaiter.AddRef();
                await _updateCountTask;
                awaiter.Release();
                _updateCountTask = null;
            }
            else if (IsFinished)
            {
                awaiter.AddRef();
                // The main slot is restored with the free-spin look when the final response still
                // has free spins.
                await ActivateMainSlotAsync(CurrentResponse.FreeSpins.Count > 0);
                awaiter.Release();
                // Win lines are copied, and the popup event may be sent, only after the main slot
                // is fully restored.
                CopyWinLinesToMainEngine();
                TryActivateMainEngine();
            }
        }

        private void OnLastLineReelStoped(int reelIndex)
        {
            // Only a stop of reel index 2 on engine 3 starts the update. The task is stored for
            // Run rather than awaited here.
            if (IsRenewed && reelIndex == 2)
            {
                _updateCountTask = _animator.UpdateCountAsync(RespinsCount, true);
            }
        }

        private void TryActivateMainEngine()
        {
            // PopupIsClosed is sent only when no free spins and no re-spins remain and the
            // previous response had re-spins, which means a re-spin round has just ended.
            if (CurrentResponse.FreeSpins.Count == 0 && CurrentResponse.ReSpinCount == 0)
            {
                if (PreviousResponse?.ReSpinCount > 0)
                {
                    MachineEnvironment.EventAggregator.SendMessage(new PopupIsClosed());
                }
            }
        }

        private void OnRespinsRecovery()
        {
            // Recovery skips the intro animation and the awaiter. It only rebuilds the re-spin
            // view and marks the round as restored.
            _isRecovery = true;
            _hotspotAnimator.HideBoth();
            _stikyIconAnimator.StickDimmedIcons(CurrentResponse.ViewReels);
            ActivateRespins();
            MachineEnvironment.EventAggregator.SendMessage(new ZALVETIA.Machines.Slot.Events.RespinEvents.Start());
        }

        private void CopyWinLinesToMainEngine()
        {
            if (CurrentResponse.WinLines?.Count > 0)
            {
                // Stores a copy of the list, so later changes to the response's win lines do not
                // affect it. With no win lines, the existing entry is left as is.
                _multiEnvironment.MultiResponseHolder.SubWinLines[0] = CurrentResponse.WinLines.ToList();
            }
        }

        private async Task ActivateMainSlotAsync(bool isFreeSpins)
        {
            _stikyIconAnimator.UnDimIcons();
            var hideWitch = _stikyIconAnimator.HideTallWitchAsync();
            // The re-spin view and the tall witch are hidden in parallel, and both must finish
            // before the end event is sent.
            await _animator.HideRespinsAsync();
            await hideWitch;
            MachineEnvironment.EventAggregator.SendMessage(new ZALVETIA.Machines.Slot.Events.RespinEvents.End());
            var respinPopupTask = _animator.ShowRespinsWinPopupAsync(CurrentResponse.WinAmount);
            CopyRespinViewReelsToMainSlot();
            await Task.Delay(DelayBeforeSwitchingIcons);
            _stikyIconAnimator.ClearStyckIcons();
            _animator.ShowMainSlot();
            _animator.EnableQuests();

            if (isFreeSpins)
            {
                _animator.SetFreeSpinBg();
                _animator.ShowFreeSpinsPanel();
            }
            else
            {
                _hotspotAnimator.ResetSpots();
                _animator.EnableMonopolyButton();
            }

            // The regular engine is activated only after the win popup finishes, although the main
            // slot is already visible.
            await respinPopupTask;
            ChangeEngineState(true);
        }

        private void ActivateRespins()
        {
            _stikyIconAnimator.DimIcons();
            _animator.DisableMonopolyButton();
            _animator.DisableQuests();
            _animator.SetRegularSpinBg();
            _animator.ShowRespinsSlot();

            // If cancellation has been requested, the view is switched but the free-spin panel,
            // the tall witch and the engine change are left alone, so the regular engine stays
            // active.
            if (!MachineEnvironment.CancellationTokenSource.IsCancellationRequested)
            {
                _animator.HideFreeSpinsPanel();
                _stikyIconAnimator.StickTallWitch();
                ChangeEngineState(false);
            }
        }

        private void OnMakeRequest()
        {
            if (RespinsCount > 0)
            {
                // Shows the count that will remain after this request; for example, 3 re-spins
                // shows 2. The returned task is not awaited.
                _animator.UpdateCountAsync(RespinsCount - 1, false);
            }
        }

        private void FreeSpinRecoveryParamedEntered(SpinResponse current, SpinResponse previous)
        {
            _animator.SetFreeSpinBg();
        }

        private void CopyRespinViewReelsToMainSlot()
        {
            _stikyIconAnimator.SetMainEngineIcons(_viewReelsProcessor.GetOriginalViewReels(), _isRecovery);
        }

        /// <summary>
        /// Engine 0 and the re-spin engines are always set to opposite states, so only one side is
        /// active at a time.
        /// </summary>
        private void ChangeEngineState(bool isRegularEngineActive)
        {
            _multiEnvironment.MultiReelEngines.ReelEngines[0].Active = isRegularEngineActive;
            Slot200Constants.RespinsEngines.ForEach(i =>
                _multiEnvironment.MultiReelEngines.ReelEngines[i].Active = !isRegularEngineActive);
        }
    }
}
