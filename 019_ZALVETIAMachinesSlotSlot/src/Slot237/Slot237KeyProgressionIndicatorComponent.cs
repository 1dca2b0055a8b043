/*
 * Drives the key counter tooltip, its activate button and an info bubble, depending on whether the
 * current bet reaches the bet of the last denomination feature. Initialize caches that bet, wires
 * the buttons, touch input and two game timers, fills the counter from the key progressive state
 * and starts the idle loop. Bet changes switch the tooltip between key counter and character views
 * only when that threshold is crossed. Game-state transitions, popups and bonus messages lock or
 * unlock the button. ShowBubble and HideBubble share two flags so that only one bubble animation
 * runs at a time.
 */
using System.Linq;
using ReelsEngine.BaseGame;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.Events.SoundEvents;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.SlotCommon.Slot237;
using Slots.Common;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot237
{
    internal class Slot237KeyProgressionIndicatorComponent : ListenerSlotComponent, IRunnerComponent,
            IListener<BetChanged>,
            IListener<OnBonus>,
            IListener<ProgressiveBonusCompleted>,
            IListener<ProgressiveBonusFinished>,
            IListener<BonusCanceled>,
            IListener<StartFreeSpinsClose>,
            IListener<Recovery>,
            IListener<End>
            ,
            IListener<PopupIsOpened>,
            IListener<PopupIsClosed>,
            IListener<Decelerate>
    {
        private readonly Slot237Config _slotConfig;

        private int _denominationBetId;
        private double _denominationBet;
        /// <summary>
        /// Holds the result of IsFirstDenomination from the last indicator refresh;
        /// Handle(BetChanged) compares against it to detect a crossing.
        /// </summary>
        private bool _isFirstDenomination;
        /// <summary>
        /// Counts Run calls made below the threshold outside free spins.
        /// </summary>
        private int _spinCounter;
        private readonly Random _random = new Random();

        /// <summary>
        /// _isBubbleVisible becomes true once the appear animation has finished. _isBubbleShowing
        /// is true while either the appear or the hide animation is running.
        /// </summary>
        private bool _isBubbleVisible;

        private bool _isBubbleShowing;
        /// <summary>
        /// Set after the spin-count bubble is requested, so that request happens at most once.
        /// </summary>
        private bool _isBubbleShownAfterSpins;

        private GameTimer _keyIdleTimer;
        private GameTimer _bubbleHideTimer;

        private AbstractNode _keyTooltip;
        private ButtonNode _keyActivateButton;
        private AbstractTextRendererNode _keysCounter;

        private AbstractNode _keyTooltipBubble;
        private ButtonNode _bubbleCloseButton;

        private const string KeyCounterShowName = "key_counter";
        private const string CharacterShowName = "character_show";

        public Slot237KeyProgressionIndicatorComponent(Slot237Config slotConfig)
        {
            _slotConfig = slotConfig;
        }

        public override void Initialize()
        {
            base.Initialize();

            // The last denomination feature id defines the threshold bet that IsFirstDenomination
            // compares the current feature value against.
            _denominationBetId = StartGameResponse.GetDenominationFeature().Last();
            _denominationBet = MachineEnvironment.BetManager.GetBetValue(_denominationBetId);

            _keyTooltip = MachineEnvironment.SlotScene.FindById<AbstractNode>("keys_tooltip");
            _keyActivateButton = _keyTooltip.FindById<ButtonNode>("key_tooltip_btn");
            _keysCounter = _keyTooltip.FindById<AbstractTextRendererNode>("key_counter_txt");

            _keyTooltipBubble =  MachineEnvironment.SlotScene.FindById<AbstractNode>("info_tooltip_buble");
            _bubbleCloseButton = _keyTooltipBubble.FindById<ButtonNode>("info_btn");

            _keyActivateButton.Clicked += OnActivateClicked;
            _bubbleCloseButton.Clicked += OnBubbleCloseClicked;

            // Both timers are created stopped. The hide timer starts only when a bubble has
            // appeared, and the idle timer first starts in InitKeysIndicator.
            _bubbleHideTimer = new GameTimer(_slotConfig.KeyIndicator.BubbleHideTime, MachineEnvironment.Game.FramePulse);
            _bubbleHideTimer.Elapsed += OnBubbleHideTimer;
            _bubbleHideTimer.Stop();

            _keyIdleTimer = new GameTimer(_slotConfig.KeyIndicator.IdleMaxInterval, MachineEnvironment.Game.FramePulse);
            _keyIdleTimer.Elapsed += OnIdleTimer;
            _keyIdleTimer.Stop();

            // Any touch release tries to hide the bubble; HideBubble ignores it when no bubble is
            // fully visible.
            MachineEnvironment.Game.Platform.TouchPanel.Up += OnTouchPanelUp;

            // These three calls depend on _denominationBet and on the nodes found above, so they
            // come last.
            SetKeysCounter(StartGameResponse);
            InitKeysIndicator();
            ShowBubbleOnStart();
        }

        public override void Subscribe()
        {
            base.Subscribe();

            // Transitions into requests, bonus or free spins lock the button. Only leaving
            // end-of-free-spins unlocks it through a transition; the other unlocks come from
            // messages.
            GameStateMachine.StopToEndFreeSpin.Triggered += LockActivateButton;
            GameStateMachine.EndFreeSpinToIdle.Triggered += UnlockActivateButton;
            GameStateMachine.StopToBonus.Triggered += LockActivateButton;
            GameStateMachine.StopToFreeSpin.Triggered += LockActivateButton;
            GameStateMachine.FreeSpinToMakeRequest.Triggered += LockActivateButton;
            GameStateMachine.IdleToMakeRequest.Triggered += LockActivateButton;
        }

        public override void Unsubscribe()
        {
            // Each field is null-checked so unsubscribing still works when Initialize never
            // assigned it.
            if (_keyActivateButton != null)
            {
                _keyActivateButton.Clicked -= OnActivateClicked;
            }

            if (_bubbleCloseButton != null)
            {
                _bubbleCloseButton.Clicked -= OnBubbleCloseClicked;
            }

            if (_bubbleHideTimer != null)
            {
                _bubbleHideTimer.Elapsed -= OnBubbleHideTimer;
            }

            if (_keyIdleTimer != null)
            {
                _keyIdleTimer.Elapsed -= OnIdleTimer;
                StopBubbleIdleTimer();
            }

            if (GameStateMachine != null)
            {
                GameStateMachine.StopToEndFreeSpin.Triggered -= LockActivateButton;
                GameStateMachine.EndFreeSpinToIdle.Triggered -= UnlockActivateButton;
                GameStateMachine.StopToBonus.Triggered -= LockActivateButton;
                GameStateMachine.StopToFreeSpin.Triggered -= LockActivateButton;
                GameStateMachine.FreeSpinToMakeRequest.Triggered -= LockActivateButton;
                GameStateMachine.IdleToMakeRequest.Triggered -= LockActivateButton;
            }

            MachineEnvironment.Game.Platform.TouchPanel.Up -= OnTouchPanelUp;

            StopBubbleHideTimer();

            base.Unsubscribe();
        }

        public void Handle(BetChanged message)
        {
            // XOR is true only when the threshold side changed. If the cached value is true and
            // the current one is false, or the reverse, the indicator refreshes. Bets that stay on
            // the same side leave it alone.
            if (_isFirstDenomination ^ IsFirstDenomination())
            {
                UpdateKeysIndicator();
            }
        }

        public void Handle(OnBonus message)
        {
            LockActivateButton();
        }

        protected void LockActivateButton(Event e = null)
        {
            _keyActivateButton.SetIsTouchable(false);
        }

        protected void UnlockActivateButton(Event e = null)
        {
            // Unlocking is refused while the response is a bonus or carries free spins, so unlock
            // requests from popups or Decelerate cannot re-enable the button during a feature.
            if (!CurrentResponse.IsBonus && CurrentResponse.FreeSpins.Count == 0)
            {
                _keyActivateButton.SetIsTouchable(true);
            }
        }

        public void Handle(ProgressiveBonusCompleted message)
        {
            // The message carries a common-API start game, which is converted to the reels-engine
            // type and stored as the current start game response.
            var response = MachineEnvironment.ResponseConverter.Convert<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(message.StartGame);
            MachineEnvironment.ResponseWrapper.SetREStartGameResponse(response);

            SetKeysCounter(response.SpinResponse);

            // IsBonus must be cleared before UnlockActivateButton, because that method refuses to
            // unlock while IsBonus is true.
            CurrentResponse.IsBonus = false;

            UnlockActivateButton();
        }

        public void Handle(ProgressiveBonusFinished message)
        {
            // No bubble is shown while another bonus is pending.
            if (message.StartGame.HasBonus)
            {
                return;
            }

            if (IsFirstDenomination())
            {
                // Example: a key count listed in FirstKeyProgressionCount picks txt2 or txt3 at
                // even odds. A count only in SecondKeyProgressionCount picks txt1. A count in
                // neither list shows nothing, and the first list wins when both contain it.
                int keys = message.StartGame.SpinResponse.GetProgressiveState(_slotConfig.Slot.KeyProgressiveId).currentProgress;

                if (_slotConfig.KeyIndicator.FirstKeyProgressionCount.Contains(keys))
                {
                    ShowBubble(IsRandomChance50() ? "txt2" : "txt3", _slotConfig.KeyIndicator.BubbleHideTime);
                }
                else if (_slotConfig.KeyIndicator.SecondKeyProgressionCount.Contains(keys))
                {
                    ShowBubble("txt1", _slotConfig.KeyIndicator.BubbleHideTime);
                }
            }
            else
            {
                // Below the threshold, txt4 is requested on every finish, still subject to
                // ShowBubble's guards.
                ShowBubble("txt4", _slotConfig.KeyIndicator.BubbleHideTime);
            }
        }

        public void Handle(BonusCanceled message)
        {
            SetKeysCounter(StartGameResponse);
        }
        
        public void Handle(StartFreeSpinsClose message)
        {
            // Below the threshold, the button is released and hidden when the free-spins start
            // popup closes.
            if (!IsFirstDenomination())
            {
                _keyActivateButton.PostStateMachineEvent("up");
                _keyActivateButton.PostStateMachineEvent("hide");
            }
        }

        public void Handle(Recovery e)
        {
            // On recovery below the threshold, the button is released and hidden in the same way.
            if (!IsFirstDenomination())
            {
                _keyActivateButton.PostStateMachineEvent("up");
                _keyActivateButton.PostStateMachineEvent("hide");
            }
        }

        public void Handle(End e)
        {
            // At End below the threshold, the button is released and shown again.
            if (!IsFirstDenomination())
            {
                _keyActivateButton.PostStateMachineEvent("up");
                _keyActivateButton.PostStateMachineEvent("show");
            }
        }
        
        public void Handle(PopupIsOpened message)
        {
            LockActivateButton();
        }

        public void Handle(PopupIsClosed message)
        {
            UnlockActivateButton();
        }

        public void Handle(Decelerate message)
        {
            UnlockActivateButton();
        }

        private void OnActivateClicked()
        {
            // Clicks during free spins are ignored. Otherwise the bet jumps to the threshold
            // denomination and a BetChanged message is sent, the same message type
            // Handle(BetChanged) uses to switch the tooltip.
            if (MachineEnvironment.SlotState.IsFreespins)
            {
                return;
            }

            SetBet(_denominationBetId);
            HideBubble();
        }

        private void OnBubbleCloseClicked()
        {
            HideBubble();
        }

        private void OnBubbleHideTimer()
        {
            HideBubble();
        }

        private void OnIdleTimer()
        {
            // The timer is rearmed first so the idle loop continues even when this tick is skipped
            // below.
            StartIdleTimer();

            if (_isBubbleShowing || _isBubbleVisible)
            {
                return;
            }

            if (MachineEnvironment.SlotState.IsFreespins)
            {
                return;
            }

            // The idle animation matches the current view: key counter at or above the threshold,
            // character below it.
            if (IsFirstDenomination())
            {
                _keyTooltip.PostStateMachineEvent(KeyCounterShowName);
                _keyTooltip.PostStateMachineEvent("key_counter_idle");
            }
            else
            {
                _keyTooltip.PostStateMachineEvent(CharacterShowName);
                _keyTooltip.PostStateMachineEvent("character_idle");
            }
        }

        protected void OnTouchPanelUp(Evtero.Input.Touch touch, Evtero.Input.Touch touch1)
        {
            HideBubble();
        }

        private bool IsRandomChance50()
        {
            // Random.Next(2) yields 0 or 1, which gives even odds.
            return _random.Next(2) == 0;
        }

        private void StartBubbleHideTimer(float interval)
        {
            // The float interval is truncated to int before the reset, e.g. 2.9 becomes 2.
            _bubbleHideTimer.ResetTo((int)interval);
            _bubbleHideTimer.Start();
        }

        private void StopBubbleHideTimer()
        {
            _bubbleHideTimer.Stop();
        }

        private void StartIdleTimer()
        {
            _keyIdleTimer.Start();
            // Random.Next excludes its upper bound, so the next delay lies in [IdleMinInterval,
            // IdleMaxInterval). For example, 5 and 10 give a delay from 5 to 9.
            _keyIdleTimer.ResetTo(_random.Next(_slotConfig.KeyIndicator.IdleMinInterval, _slotConfig.KeyIndicator.IdleMaxInterval));
        }

        private void StopBubbleIdleTimer()
        {
            _keyIdleTimer.Stop();
        }

        private void SetBet(int betId)
        {
            MachineEnvironment.BetManager.SetFeatureId(betId);
            // The new FeatureValue is cast to long for the message.
            MachineEnvironment.EventAggregator.SendMessage(new BetChanged((long)MachineEnvironment.BetManager.FeatureValue, MachineEnvironment.BetManager.TotalFeatureValue));
        }

        private bool IsFirstDenomination()
        {
            // A bet at or above the cached denomination bet passes. With a threshold of 100, bets
            // of 100 and 200 pass and a bet of 50 does not.
            return MachineEnvironment.BetManager.FeatureValue >= _denominationBet;
        }

        private void SetKeysCounter(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
        {
            var progressiveState = response.GetProgressiveState(_slotConfig.Slot.KeyProgressiveId);
            // Shown as current/size, e.g. 3/10.
            _keysCounter.TextRenderer.Text = progressiveState.currentProgress + "/" + progressiveState.progressiveSize;
        }

        private void InitKeysIndicator()
        {
            _isFirstDenomination = IsFirstDenomination();

            // The view is set directly here, without the transition animations used by
            // UpdateKeysIndicator.
            _keyTooltip.PostStateMachineEvent(_isFirstDenomination ? KeyCounterShowName : CharacterShowName);
            StartIdleTimer();
        }

        private async void ShowBubble(string state, float timeToHide)
        {
            // Requests that arrive while a bubble is visible or animating are dropped, not queued.
            if (_isBubbleVisible || _isBubbleShowing)
            {
                return;
            }

            // At or above the threshold, the tooltip view events are posted and the button is
            // released and hidden before the bubble appears.
            if (IsFirstDenomination())
            {
                _keyTooltip.PostStateMachineEvent(KeyCounterShowName);
                _keyTooltip.PostStateMachineEvent(CharacterShowName);
                _keyActivateButton.PostStateMachineEvent("up");
                _keyActivateButton.PostStateMachineEvent("hide");
            }

            // This flag is set before the await so overlapping Show or Hide calls return early
            // during the animation. Because the method is async void, callers continue without
            // waiting for it.
            _isBubbleShowing = true;

            _keyTooltipBubble.FindById<AbstractNode>("info_txt").PostStateMachineEvent(state);

            await _keyTooltipBubble.PostStateMachineEventAsync("appear");

            // The hide countdown starts only after the appear animation completes.
            StartBubbleHideTimer(timeToHide);

            _isBubbleShowing = false;
            _isBubbleVisible = true;
        }

        private async void HideBubble()
        {
            // Only a fully shown bubble can be hidden; a hide request during the appear animation
            // is ignored.
            if (!_isBubbleVisible || _isBubbleShowing)
            {
                return;
            }

            if (IsFirstDenomination())
            {
                _keyTooltip.PostStateMachineEvent(KeyCounterShowName);
            }

            _isBubbleShowing = true;

            await _keyTooltipBubble.PostStateMachineEventAsync("hide");

            StopBubbleHideTimer();

            _isBubbleShowing = false;
            _isBubbleVisible = false;
        }

        private void ShowBubbleOnStart()
        {
            // The start bubble appears only below the threshold and when no free spins are
            // pending.
            if (!IsFirstDenomination() && StartGameResponse.FreeSpins.Count == 0)
            {
                ShowBubble("txt0", _slotConfig.KeyIndicator.BubbleHideTimeOnStart);
            }
        }

        private void UpdateKeysIndicator()
        {
            _isFirstDenomination = IsFirstDenomination();

            // Unlike InitKeysIndicator, this plays a transition animation into the new view and
            // shows the button again.
            _keyTooltip.PostStateMachineEvent(_isFirstDenomination ? "transition_to_key_counter" : "transition_to_character");
            _keyActivateButton.PostStateMachineEvent("up");
            _keyActivateButton.PostStateMachineEvent("show");

            StartIdleTimer();
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // During a bonus the button is locked before any other check.
            if (CurrentResponse.IsBonus)
            {
                LockActivateButton();
            }

            // Spins at or above the threshold, or with free spins, neither count nor show the
            // bubble.
            if (IsFirstDenomination() || CurrentResponse.FreeSpins.Count > 0)
            {
                return;
            }
            
            _spinCounter++;

            // Equality means the bubble is requested on exactly that spin count. The flag is set
            // whether or not ShowBubble actually displayed it.
            if (!_isBubbleShownAfterSpins && _spinCounter == _slotConfig.KeyIndicator.SpinCountToShowBubble)
            {
                ShowBubble("txt0", _slotConfig.KeyIndicator.BubbleHideTime);

                _isBubbleShownAfterSpins = true;
            }
        }

    }
}
