/*
 * Runs a two-wheel bonus in which each server response becomes a message whose actions spin the
 * current wheel through a rotation controller and later stop it on the selected sector. When the
 * wheel stops, OnWheelStopped decides which win animation, popup or second-wheel intro messages to
 * queue on the engine, using the bonus state, the response's bonusRound and the wheel that just
 * spun. _rotatingWheelIndex carries the wheel number between spins and restores. Frame pulses
 * subscribed in Start drive whichever controller is active. Round 0 holds the wheels and caches
 * win-animation durations once; round 1 is the final popup that counts up the total win.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Minigame.Common;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
using ZALVETIA.Machines.Slot.SlotCommon.Slot162;
using ContentSystem;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Ext.Scene;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Evtero.Scene.V3;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Minigame.MiniGame162
{
    public class MiniGame162 : MiniGamePluginV3.MiniGamePluginV3<BonusLevelResponse, Slot162CustomConfig>
    {
        /// <summary>
        /// Wheel numbers double as the bonusRound values compared against responses, so bonusRound
        /// 2 makes the next spin use wheel_2.
        /// </summary>
        private const int FirstWheelResultIndex = 1;
        private const int SecondWheelResultIndex = 2;
        private const int GrandJackpotWinRoundIndex = 1;
        private const string WheelTemplate = "wheel_";
        private const string NextButtonClickActionKey = "NextButtonClick";
        private const string StartButtonStateKey = "StartButtonState";
        private const string DisabledButtonState = "dis";
        private const string SectorWinAnimationKey = "SectorWinAnimation";
        private const string SectorWinAnimationDurationKey = "SectorWinAnimationDuration";
        private const string AppearWheelHighlightAnimationKey = "AppearWheelHighlightAnimation";
        /// <summary>
        /// Wheel the next spin targets; it starts at 1 and is overwritten from bonusRound on
        /// restore and after each stop that reaches the end of OnWheelStopped.
        /// </summary>
        private int _rotatingWheelIndex = FirstWheelResultIndex;
        /// <summary>
        /// Set by the start action and cleared in the stop continuation; while set, it receives
        /// frame updates and raises the lug ticks handled by OnCollidedWithLug.
        /// </summary>
        private MiniGame162RotationController _currentRotationController;
        private ActionActivator _actionActivator;
        private GameComponent _wheelTickSound;
        private SceneObject _firstRoundHolder;
        private double _totalWin;
        /// <summary>
        /// Built once when round 0 is first ready, keyed by the state names of sector_anim's first
        /// child. The win-animation setters index it directly, so an animation key missing from
        /// those states throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, int> _winningStateDurations;
        /// <summary>
        /// Picks stop_ over spin_ tick sounds; it is cleared when a spin starts and set some delay
        /// after braking begins.
        /// </summary>
        private bool _isStopping;
        private FadeSceneObject _fade;

        public MiniGame162(
            IGameService gameService,
            MinigameStartParams startParams,
            SlotsGame game) : base(FirstWheelResultIndex, 162, gameService, startParams, game) { }

        public override void Initialize()
        {
            // Moves the round's scene under bonus_holder and zeroes both positions, so the round
            // sits at the holder's origin; the scene leaves its old parent before it is added.
            _firstRoundHolder = Scene.GetParent().FindById<SceneObject>("bonus_holder");
            var round = MiniGameEngine.CurrentRound.Scene;
            _firstRoundHolder.TransformModel.Position = Vector2D.Zero;
            round.GetTransformModel().Position = Vector2D.Zero;
            round.GetParent().RemoveChild(round);
            _firstRoundHolder.AddChild(round);
            _wheelTickSound = round.FindById<GameComponent>("wheel_spin_sound");
            // Drives the final total-win count-up on the round's frame pulse; Stop halts it.
            _actionActivator = new ActionActivator(round.GetFramePulse());
            _fade = new FadeSceneObject(round.Game, 0.75f);
            _fade.DrawOrder = 0;
            round.AddSceneAsChild((AbstractNode) round.CreateAdapter(_fade));
        }

        protected override KeyValuePair<string, ContentNode>? CreateIPadFooterBorder(IContentProvider contentProvider)
        {
            return null;
        }

        /// <summary>
        /// Ids 1 to 5 map to popup state names, and anything else, including 0, falls back to
        /// "mini". Callers pass magnitudes, so winningSet -3 yields "major".
        /// </summary>
        protected string GetJackpotState(long jackpotId)
        {
            switch (jackpotId)
            {
                case 1: return "mini";
                case 2: return "minor";
                case 3: return "major";
                case 4: return "super";
                case 5: return "grand";
                default: return "mini";
            }
        }

        /// <summary>
        /// Rebuilds the first wheel as already landed: a Win message whose action turns wheel_1 to
        /// the selected sector, with the start button state taken from enableSpinButton.
        /// </summary>
        private IRoundMessage GetRestoreMessage(BonusLevelResponse response, bool enableSpinButton)
        {
            var restoreFirstWheelMessage = new RoundMessage(MessageResult.Win);
            restoreFirstWheelMessage.SetValue(AppearWheelHighlightAnimationKey, "default");
            var animation = new FuncIntervalAction(delegate
            {
                var sectorAnim = MiniGameEngine.CurrentRound.Scene.FindById<GameComponent>(WheelTemplate + FirstWheelResultIndex);
                // Float division: if Wheel1SectorsCount were 12 and userSelection 3, the wheel is
                // set to 360 - 30 * 3 = 270 degrees.
                var angle = 360f - 360f / CustomConfig.Wheel1SectorsCount * response.userSelection;
                sectorAnim.GetTransformModel().Angle = angle;
            });
            var buttonState = Slot159Helper.GetButtonState(enableSpinButton);
            restoreFirstWheelMessage.SetValue(StartButtonStateKey, buttonState);
            restoreFirstWheelMessage.DynamicActions.Add("RestoreAction", animation);
            return restoreFirstWheelMessage;
        }

        /// <summary>
        /// Resumes an interrupted bonus. On the first wheel, only the landed first wheel is
        /// restored, with spinning enabled. Otherwise spinning stays disabled, and an Intro message
        /// clicks startBtn1 and picks the highlight from userChoices. _rotatingWheelIndex takes
        /// bonusRound so the next response spins the right wheel.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var initMessage = new RoundMessage(MessageResult.Init);
            InitializeStartMessage(initMessage, bonusMessage);
            _rotatingWheelIndex = bonusMessage.bonusRound;
            if (bonusMessage.bonusRound == FirstWheelResultIndex)
            {
                RestoreMessages.Add(GetRestoreMessage(bonusMessage, true));
            }
            else
            {
                RestoreMessages.Add(GetRestoreMessage(bonusMessage, false));
                var appearSecondWheelMessage = new RoundMessage(MessageResult.Intro);
                SetNextButtonClickAction(FirstWheelResultIndex, appearSecondWheelMessage, true);
                SetAppearWheelHighlightAnimation(appearSecondWheelMessage, bonusMessage.userChoices);
                RestoreMessages.Add(appearSecondWheelMessage);
            }

            initMessage.Picks = FirstWheelResultIndex;
            // Round 0 is reloaded without its start animation.
            return new NextRoundMessage(0, initMessage) { PlayStartAnimation = false };
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse response)
        {
            initMessage.Picks = FirstWheelResultIndex;
            initMessage.SetValue(AppearWheelHighlightAnimationKey, "wof1");
        }

        public override void CreateLoadingScreen()
        {
        }

        /// <summary>
        /// Forwards frame time to the spinning controller; between spins the field is null and
        /// nothing happens.
        /// </summary>
        private void OnRoundFramePulsate(float time)
        {
            _currentRotationController?.Update(time);
        }

        /// <summary>
        /// Makes one Init message per response, carrying start and stop actions for the wheel
        /// GetNextWheel returns. Because this is an iterator, the body runs only when the result is
        /// enumerated, and that includes sending BonusFinish when the state is already Finished.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            var spinWheelMessage = new RoundMessage(MessageResult.Init);
            var wheelIndex = GetNextWheel(response);
            spinWheelMessage.DynamicActions.Add("StartWheel", GetStartWheelAnimation(response, wheelIndex));
            spinWheelMessage.DynamicActions.Add("StopWheel", GetStopWheelAnimation(response, wheelIndex));

            if (BonusGameState == BonusState.Finished)
                EventAggregator.SendMessage<Slot153Events.BonusFinish>();

            yield return spinWheelMessage;
        }

        /// <summary>
        /// The controller is built when the action runs, not when the message is made, so it reads
        /// the round scene current at that moment. The trailing empty action makes the step last
        /// StartDuration.
        /// </summary>
        protected AbstractIntervalAction GetStartWheelAnimation(BonusLevelResponse response, int wheelIndex)
        {
            var rotationStart = new FuncIntervalAction(() =>
            {
                _currentRotationController = CreateRotationController(response, wheelIndex);
                _currentRotationController.CollidedWithLug += OnCollidedWithLug;
                _currentRotationController.Start(CustomConfig.AccelerationDuration);
                _isStopping = false;
            });
            return new SequenceInterval(rotationStart, new EmptyIntervalAction(CustomConfig.StartDuration));
        }

        /// <summary>
        /// Every lug hit posts "default" and then the wheel-specific event; wheel 2 gets "spin_2"
        /// before the stopping delay has passed and "stop_2" after it.
        /// </summary>
        private void OnCollidedWithLug()
        {
            _wheelTickSound.PostStateMachineEvent("default");
            _wheelTickSound.PostStateMachineEvent(_isStopping ? $"stop_{_rotatingWheelIndex}" : $"spin_{_rotatingWheelIndex}");
        }

        /// <summary>
        /// Index 1 uses Wheel1SectorsCount and any other index uses Wheel2SectorsCount; null is
        /// passed for the blinking sector.
        /// </summary>
        protected MiniGame162RotationController CreateRotationController(BonusLevelResponse response, int wheelIndex)
        {
            var round = MiniGameEngine.CurrentRound.Scene;
            var wheel = round.FindById<GameComponent>($"{WheelTemplate}{wheelIndex}");
            var sectorCount = wheelIndex == 1 ? CustomConfig.Wheel1SectorsCount : CustomConfig.Wheel2SectorsCount;
            return new MiniGame162RotationController(
                new SceneObjectRotateableAdapter(wheel),
                null,
                sectorCount,
                round.Game.FramePulse,
                maxVelocity: CustomConfig.MaxVelocity);
        }

        /// <summary>
        /// After RotationDuration, the wheel is told to brake onto userSelection with
        /// MinBreakingTurnoverCount passed as the minimum turn count. The guard skips this if the
        /// controller or the engine is already gone.
        /// </summary>
        protected AbstractIntervalAction GetStopWheelAnimation(BonusLevelResponse response, int wheelIndex)
        {
            return new SequenceInterval(
                new EmptyIntervalAction(CustomConfig.RotationDuration),
                new FuncIntervalAction(() =>
                {
                    if (_currentRotationController == null || MiniGameEngine == null)
                        return;

                    // Declared before assignment so the handler can unsubscribe itself on its
                    // first Stopping call. It then waits SpinStoppingDelay before switching the
                    // ticks to stop sounds.
                    Action<float> act = null;
                    act = async t =>
                    {
                        if (_currentRotationController != null)
                            _currentRotationController.Stopping -= act;
                        await Task.Delay(CustomConfig.SpinStoppingDelay);
                        _isStopping = true;
                    };
                    _currentRotationController.Stopping += act;
                    _currentRotationController
                        .StopAsync(response.userSelection, CustomConfig.MinBreakingTurnoverCount)
                        .ContinueWith(t =>
                        {
                            // Runs on the synchronization context captured when the continuation
                            // was set up, whether StopAsync completed, faulted or was cancelled.
                            // Detaching the lug handler and clearing the field before
                            // OnWheelStopped leaves no controller between spins.
                            _currentRotationController.CollidedWithLug -= OnCollidedWithLug;
                            _currentRotationController = null;
                            OnWheelStopped(response, wheelIndex);
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                }));
        }

        /// <summary>
        /// Ignores the response and returns the tracked wheel number.
        /// </summary>
        protected int GetNextWheel(BonusLevelResponse response)
        {
            return _rotatingWheelIndex;
        }

        /// <summary>
        /// winningSet 0 counts as a free-spins award; this decides between the finish popup round
        /// and ending straight into free spins.
        /// </summary>
        protected bool IsFreeSpinsReceived(BonusLevelResponse response)
        {
            return response.winningSet == 0;
        }

        /// <summary>
        /// Called once a wheel has stopped. It returns early when the state is ToBeFinished or the
        /// engine is gone, and a Finished bonus goes to OnBonusStateClosed without updating
        /// _rotatingWheelIndex. Otherwise _rotatingWheelIndex still names the wheel that just
        /// stopped. bonusRound 1 after wheel 2 presents the second-wheel result plus an Outro
        /// multiplier popup. bonusRound 1 after wheel 1 presents a first-wheel win plus a Failure
        /// popup. bonusRound 2 disables the start button and queues an Intro that highlights the
        /// wheel and clicks into it.
        /// </summary>
        protected void OnWheelStopped(BonusLevelResponse response, int wheelIndex)
        {
            if (BonusGameState == BonusState.ToBeFinished) return;
            if (MiniGameEngine == null) return;
            // Kept for the count-up in the final popup round.
            _totalWin = response.totalWin;
            var winMessage = new RoundMessage(MessageResult.Present);

            if (BonusGameState == BonusState.Finished)
            {
                OnBonusStateClosed(response, winMessage);
                return;
            }
            if (response.bonusRound == FirstWheelResultIndex)
            {
                SetNextButtonClickAction(FirstWheelResultIndex, winMessage, false);
                winMessage.SetValue(StartButtonStateKey, "up");
                if (_rotatingWheelIndex == SecondWheelResultIndex)
                {
                    SetSecondWheelWinAnimation(winMessage, response.winningSet);
                    // The win presentation is proceeded first, then the follow-up message carrying
                    // the popup.
                    MiniGameEngine.ProceedMessage(winMessage);
                    var hideFirstWheelMessage = new RoundMessage(MessageResult.Outro);
                    SetShowPopupAction(hideFirstWheelMessage, response, true);
                    MiniGameEngine.ProceedMessage(hideFirstWheelMessage);
                }
                else
                {
                    SetFirstWheelWinAnimation(winMessage, response.winningSet);
                    MiniGameEngine.ProceedMessage(winMessage);
                    var appearSecondWheelMessage = new RoundMessage(MessageResult.Failure);
                    SetShowPopupAction(appearSecondWheelMessage, response, false);
                    MiniGameEngine.ProceedMessage(appearSecondWheelMessage);
                }
            }
            else if (response.bonusRound == SecondWheelResultIndex)
            {
                winMessage.SetValue(StartButtonStateKey, DisabledButtonState);
                SetFirstWheelWinAnimation(winMessage, response.winningSet);
                MiniGameEngine.ProceedMessage(winMessage);
                var appearSecondWheelMessage = new RoundMessage(MessageResult.Intro);
                SetAppearWheelHighlightAnimation(appearSecondWheelMessage, response.userChoices);
                SetNextButtonClickAction(wheelIndex, appearSecondWheelMessage, true);
                MiniGameEngine.ProceedMessage(appearSecondWheelMessage);
            }

            // A bonusRound other than 1 or 2 queues nothing but still reaches this update.
            _rotatingWheelIndex = response.bonusRound;
        }

        /// <summary>
        /// Counts negative entries: [3, -2] has exactly one and gives "wof2", while [3, -2, -4] or
        /// [3] give "default".
        /// </summary>
        private void SetAppearWheelHighlightAnimation(RoundMessage message, List<int> userChoices)
        {
            // second round is starting or not
            var appearSecondRound = userChoices.Count(x => x < 0) == 1;
            message.SetValue(AppearWheelHighlightAnimationKey, appearSecondRound ? "wof2" : "default");
        }

        /// <summary>
        /// Below the configured threshold the free_spins animation plays, otherwise jackpot_wheel;
        /// with a threshold of 2, winningSet 1 gives free_spins and 3 gives jackpot_wheel.
        /// </summary>
        private void SetSecondWheelWinAnimation(RoundMessage winMessage, int responseWinningSet)
        {
            var secondWheelAnimation = responseWinningSet < CustomConfig.MinSecondWheelJPAnimationMultipier 
                ? "free_spins" 
                : "jackpot_wheel";

            winMessage.SetValue(SectorWinAnimationKey, secondWheelAnimation);
            winMessage.SetValue(SectorWinAnimationDurationKey, _winningStateDurations[secondWheelAnimation]);
        }

        /// <summary>
        /// The 0 and 5 cases are tested before the sign, so winningSet 3 plays "jackpot" and -3
        /// plays "jackpot_wheel".
        /// </summary>
        private void SetFirstWheelWinAnimation(RoundMessage winMessage, int responseWinningSet)
        {
            string winAnimationKey;
            if (responseWinningSet == 0) // can be only free spins
            {
                winAnimationKey = "free_spins";
            }
            else if (responseWinningSet == 5) // grand win in second round
            {
                winAnimationKey = "grand";
            }
            else if (responseWinningSet < 0) // jackpot win in second round
            {
                winAnimationKey = "jackpot_wheel";
            }
            else // jackpot win (mini, minor, major, super) in first round 
            {
                winAnimationKey = "jackpot";
            }
            winMessage.SetValue(SectorWinAnimationKey, winAnimationKey);
            winMessage.SetValue(SectorWinAnimationDurationKey, _winningStateDurations[winAnimationKey]);
        }

        /// <summary>
        /// With the multiplier, the multiplier is winningSet and the state comes from the last user
        /// choice, so a last choice of -4 gives "super_multi". Without it, the multiplier is -1 and
        /// the state comes from the magnitude of winningSet, so -2 gives "minor". The action sends
        /// the popup event, awaits its awaiter, then queues a Loss message if the engine still
        /// exists.
        /// </summary>
        private void SetShowPopupAction(RoundMessage roundMessage, BonusLevelResponse response, bool showPopupWithMultiplier)
        {
            var multiplier = showPopupWithMultiplier ? response.winningSet : -1;
            var popupState = showPopupWithMultiplier
                ? GetJackpotState(Math.Abs(response.userChoices.Last())) + "_multi"
                : GetJackpotState(Math.Abs(response.winningSet));

            roundMessage.DynamicActions.Add(
                "ShowPopupAction",
                new FuncIntervalAction(async () =>
                {
                    var awaiter = new Awaiter();
                    awaiter.AddRef();
                    var intermediateResultEvent = new Slot162IntermediatePopupEvent(
                        "bonus/win/scene.object", 
                        popupState, 
                        (long)response.levelAmount, 
                        awaiter, 
                        multiplier);
                    EventAggregator.SendMessage(intermediateResultEvent);
                    await intermediateResultEvent.Awaiter;
                    MiniGameEngine?.ProceedMessage(new RoundMessage(MessageResult.Loss));
                }));
        }

        /// <summary>
        /// Final stop: shows the win with the start button disabled, then sends BonusOutro. Without
        /// free spins, round 1 is loaded with the finish message, and OnRoundLoaded starts the
        /// count-up popup there. With free spins, a FreeSpins message's action ends the minigame
        /// directly and round 1 is skipped.
        /// </summary>
        private void OnBonusStateClosed(BonusLevelResponse response, RoundMessage winMessage)
        {
            SetNextButtonClickAction(FirstWheelResultIndex, winMessage, false);
            winMessage.SetValue(StartButtonStateKey, DisabledButtonState);
            SetFirstWheelWinAnimation(winMessage, response.winningSet);
            MiniGameEngine.ProceedMessage(winMessage);
            MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.BonusOutro));
            if (!IsFreeSpinsReceived(response))
            {
                var bonusGameEnd = new NextRoundMessage(1, GetFinishMessage(response));
                MiniGameEngine.ProceedMessage(bonusGameEnd);
                return;
            }

            var winMsg = new RoundMessage(MessageResult.FreeSpins);
            winMsg.DynamicActions.Add("FinishBonus", new FuncIntervalAction(() =>
            {
                OnMiniGameEnded(this, new GameMessage());
            }));
            MiniGameEngine.ProceedMessage(winMsg);
        }

        /// <summary>
        /// Every call fills the same action key. It uses an instant empty action when no click is
        /// wanted; otherwise, when the action runs, it clicks startBtn followed by the wheel
        /// number, e.g. startBtn1.
        /// </summary>
        private void SetNextButtonClickAction(int wheelIndex, RoundMessage winMessage, bool actionRequired)
        {
            if (!actionRequired)
            {
                winMessage.DynamicActions.Add(NextButtonClickActionKey, new EmptyIntervalAction(0));
            }
            else
            {
                winMessage.DynamicActions.Add(
                    NextButtonClickActionKey,
                    new FuncIntervalAction(
                        () => { MiniGameEngine.CurrentRound.Scene.FindById<GameComponent>($"startBtn{wheelIndex}").DoClick(); }));
            }
        }

        /// <summary>
        /// The frame-pulse hookup is skipped when no round is loaded; Stop unsubscribes under the
        /// same check.
        /// </summary>
        public override void Start()
        {
            base.Start();
            EventAggregator.SendMessage<Slot153Events.BonusStart>();
            if (MiniGameEngine.CurrentRound != null)
                MiniGameEngine.CurrentRound.Scene.Game.FramePulse.FramePulsate += OnRoundFramePulsate;
        }

        /// <summary>
        /// Pulses are unhooked before the controller is disposed, so no later frame update is
        /// forwarded to it. The holder is emptied after base.Stop.
        /// </summary>
        public override void Stop()
        {
            if (MiniGameEngine.CurrentRound != null)
                MiniGameEngine.CurrentRound.Scene.Game.FramePulse.FramePulsate -= OnRoundFramePulsate;
            _currentRotationController?.Dispose();
            base.Stop();
            EventAggregator.SendMessage<Slot153Events.BonusEnd>();
            _firstRoundHolder?.RemoveAllChildren();
            _actionActivator.Stop();
        }

        /// <summary>
        /// Shows the skip button and counts totalWin_text linearly from 0 to _totalWin over
        /// BonusGameWinCountingTime. Pressing skip hides the button and calls End on the activator,
        /// and Done hides skip and writes the exact total.
        /// </summary>
        private void StartFinalPopupAnimation()
        {
            var skipButton = MiniGameEngine.CurrentRound.Scene.FindById<GameComponent>("skip_button");
            var totalWinTxt = MiniGameEngine.CurrentRound.Scene.FindById<GameComponent>("totalWin_text");
            EnableSkip(skipButton, true);
            skipButton.SubscribeOnClicked(() =>
            {
                EnableSkip(skipButton, false);
                _actionActivator.End();
            });

            var winningCounting = new InterpolateIntervalAction<double>().WithParameters(
                CustomConfig.BonusGameWinCountingTime,
                0,
                _totalWin,
                MathHelper.LinearInterpolation);
            // Intermediate values are rounded before formatting, e.g. 1234.6 is shown as 1235.
            winningCounting.ValueChange += x => { totalWinTxt.GetFormattedTextLine().Text = Math.Round(x).ToCommaSeparatedString(); };
            winningCounting.Done += () =>
            {
                EnableSkip(skipButton, false);
                totalWinTxt.GetFormattedTextLine().Text = _totalWin.ToCommaSeparatedString();
            };

            _actionActivator.Action = winningCounting;
            _actionActivator.Start();
        }

        /// <summary>
        /// Visibility and touchability always change together.
        /// </summary>
        void EnableSkip(GameComponent skipButton, bool e)
        {
            skipButton.Hidden = !e;
            skipButton.SetIsTouchable(e);
        }

        /// <summary>
        /// Round 1 is the finish popup: it is centred on popup_bounds before the count-up starts.
        /// </summary>
        protected override void OnRoundLoaded(object sender, EventArgs e)
        {
            base.OnRoundLoaded(sender, e); 
            if (MiniGameEngine.CurrentRoundIndex == 1)
            {
                SlotsGame.DeviceScreen.CenterByBounds(
                    SlotsGame.ScreenManager.Projection,
                    MiniGameEngine.CurrentRound.Scene,
                    "popup_bounds");
                StartFinalPopupAnimation();
            }
        }

        /// <summary>
        /// Durations are cached only on the first ready of round 0. Each state takes the longer of
        /// its sector animation and its win sound, truncated to int; for example, 1500 and 2200
        /// give 2200.
        /// </summary>
        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            base.OnRoundReady(sender, e);
            if (e.RoundIndex == 0)
            {
                if (_winningStateDurations == null)
                {
                    _winningStateDurations = new Dictionary<string, int>();
                    var sectorAnim = MiniGameEngine.CurrentRound.Scene.FindById<GameComponent>("sector_anim");
                    var winSound = MiniGameEngine.CurrentRound.Scene.FindById<GameComponent>("win_sound");
                    foreach (var key in sectorAnim.GetChildren().First().GetActions().Keys)
                    {
                        var sectorAnimDur = sectorAnim.FindStateDuration(key);
                        var soundDur = winSound.FindStateDuration(key);
                        _winningStateDurations.Add(key, (int) Math.Max(sectorAnimDur, soundDur));
                    }
                }
            }
        }
    }
}
