/*
 * Runs a three-wheel bonus in which each pick spins one wheel, and a spin that pays nothing moves
 * play on to the next wheel. InitializeStartMessage splits the server's icon list into per-wheel
 * value sets and jackpot amounts. ConvertResponseToMessage turns each server response into stop,
 * result, next-wheel, jackpot and finish messages, and CreateRestoreMessages rebuilds the stopped
 * wheels from saved choices. Wheel animations are queued as actions that build a
 * RotationController for the active wheel, which the FramePulsate handler subscribed in Start
 * drives each frame and Stop disposes. _currentWheelIndex is the state shared by all of these
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.Common;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Actions;
using Evtero.Actions.Interval;
using MinigameEngine.Infrastructure.Messaging;
using MinigameEngine.Core.Messaging;
using Evtero;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame102 : MiniGamePluginV3<BonusLevelResponse>
    {
        /// <summary>
        /// Controller of the wheel now spinning; every StartWheel replaces it, OnRoundFramePulsate
        /// updates it each frame and Stop disposes it.
        /// </summary>
        private RotationController _currentRotationController;
        /// <summary>
        /// One-shot timer that delays the stop sound; kept in a field so Stop can halt it.
        /// </summary>
        private GameTimer _gameTimer;
        /// <summary>
        /// Zero-based index of the wheel in play, 0 to 2 for wheel_1 to wheel_3; it is set from
        /// saved choices on restore and advanced when a spin pays nothing or hits the mega value.
        /// </summary>
        private int _currentWheelIndex;

        private const int WHEEL_1_SECTORS = 36;
        private const int WHEEL_2_SECTORS = 24;
        private const int WHEEL_3_SECTORS = 12;

        /// <summary>
        /// Sector counts by zero-based wheel index; their running sums give where each wheel's
        /// values start in the icon list: 0, 36 and 60.
        /// </summary>
        private readonly int[] WLEEL_SECTORS_COUNT = { WHEEL_1_SECTORS, WHEEL_2_SECTORS, WHEEL_3_SECTORS };
        /// <summary>
        /// Angle offset per wheel, passed to the RotationController together with the sector count
        /// at the same index.
        /// </summary>
        private readonly float[] LUG_OFFSET_ANGLE = { 260, 210, 420 };

        /// <summary>
        /// Indices into the icon list of the jackpot multipliers; 56 lies in wheel 2's range (36 to
        /// 59), and 65 and 71 lie in wheel 3's range (60 to 71).
        /// </summary>
        private const int MINI_WIN_POSITION = 56;
        private const int MAJOR_WIN_POSITION = 65;
        private const int MEGA_WIN_POSITION = 71;

        private const int MAX_PICKS = 3;

        private const string MINI_VALUE_KEY = "MiniValue";
        private const string MAJOR_VALUE_KEY = "MajorValue";
        private const string MEGA_VALUE_KEY = "MegaValue";

        private const string WIN_TYPE_KEY = "WinType";

        private const string START_WHEEL_KEY = "StartWheel";
        private const string STOP_WHEEL_KEY = "StopWheel";
        private const string WHEEL_PATTERN = "wheel_{0}";

        private const string WHEEL_1_VALUES = "Wheel1Values";
        private const string WHEEL_2_VALUES = "Wheel2Values";
        private const string WHEEL_3_VALUES = "Wheel3Values";

        private const string WHEEL_INDEX_KEY = "WheelIndex";
        private const string STEP_INDEX_KEY = "StepIndex";
        private const string SPIN_KEY = "SpinState";

        private const string SPIN_STATE = "spin";
        private const string DEFAULT_STATE = "default";

        private const string WHEEL_DIM = "WheelDim";

        private const string BG_SOUND = "bg_sound";
        private const string BG_SOUND_STATE_PATTERN = "bg_{0}";

        private const string ARROWS = "Arrows";

        private const string WIN_INDEX = "WinIndex";

        private const string WHEEL_ARROW_PATTERN = "wheel_{0}.arrow_{1}";
        private const string WHEEL_SPIN_SOUND = "wheel_spin_sound";

        private const string STOP_STATE_PATTERN = "stop_{0}";
        private const string SPIN_STATE_PATTERN = "spin_{0}";

        private long _megaWinValue;
        private long _majorWinValue;
        private long _miniWinValue;

        public MiniGame102(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int gameId = 1, int subGameId = 102) :
            base(gameId, subGameId, gameService, startParams, game)
        {

        }

        /// <summary>
        /// Reads the jackpot multipliers, publishes their bet-scaled amounts and the per-wheel
        /// value sets, and queues the spin of the current wheel; CreateRestoreMessages also calls
        /// it.
        /// </summary>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            List<long> winValues = bonusMessage.icons;

            _megaWinValue = winValues[MEGA_WIN_POSITION];
            _majorWinValue = winValues[MAJOR_WIN_POSITION];
            _miniWinValue = winValues[MINI_WIN_POSITION];

            initMessage.SetValue(MINI_VALUE_KEY, bonusMessage.totalbet * _miniWinValue);
            initMessage.SetValue(MAJOR_VALUE_KEY, bonusMessage.totalbet * _majorWinValue);
            initMessage.SetValue(MEGA_VALUE_KEY, bonusMessage.totalbet * _megaWinValue);
            // Wheel 1 takes icons 0 to 35 and keeps positive values; wheel 2 takes 36 to 59
            // without the mini value, and wheel 3 takes 60 to 71 without the major and mega
            // values, so jackpot sectors stay out of the plain lists.
            initMessage.SetValue(WHEEL_1_VALUES, winValues.Take(WLEEL_SECTORS_COUNT[0]).Where(v => v > 0));
            initMessage.SetValue(WHEEL_2_VALUES, winValues.Skip(WLEEL_SECTORS_COUNT[0]).Take(WLEEL_SECTORS_COUNT[1]).Where(v => v > 0 && v != winValues[MINI_WIN_POSITION]));
            initMessage.SetValue(WHEEL_3_VALUES, winValues.Skip(WLEEL_SECTORS_COUNT[0] + WLEEL_SECTORS_COUNT[1]).Take(WLEEL_SECTORS_COUNT[2]).Where(v => v != winValues[MEGA_WIN_POSITION] && v != winValues[MAJOR_WIN_POSITION]));

            initMessage.DynamicActions.Add(START_WHEEL_KEY, StartWheelAnimation(_currentWheelIndex));
            initMessage.Picks = MAX_PICKS;

            initMessage.SetValue(SPIN_KEY, SPIN_STATE);
            base.InitializeStartMessage(initMessage, bonusMessage);
        }

        /// <summary>
        /// As an iterator, nothing here runs, including the changes to _currentWheelIndex, until
        /// the caller enumerates it; messages come out as stop, result, then next wheel or mega,
        /// then finish.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            RoundMessage stopWheelMessage = new RoundMessage(MessageResult.Post);
            // userSelection is the sector the wheel must land on; the wheel index is read now,
            // before it is advanced below.
            stopWheelMessage.DynamicActions.Add(STOP_WHEEL_KEY, StopWheelAnimation(response.userSelection, _currentWheelIndex));

            yield return stopWheelMessage;

            RoundMessage wheelStoppedMessage = new RoundMessage(MessageResult.Debug);
            wheelStoppedMessage.SetValue(WHEEL_INDEX_KEY, _currentWheelIndex + 1);
            // 0 when the spin paid anything, 1 when it paid nothing.
            wheelStoppedMessage.SetValue(WIN_INDEX, response.levelAmount > 0 ? 0 : 1);

            yield return wheelStoppedMessage;

            // A zero amount moves play to the next wheel; WheelIndex carries the one-based number
            // of the finished wheel and StepIndex that of the next one, for example 1 and 2 after
            // the first wheel.
            if ((int)response.levelAmount == 0)
            {
                RoundMessage nextWheelMessage = new RoundMessage(MessageResult.Next);
                nextWheelMessage.SetValue(WHEEL_INDEX_KEY, _currentWheelIndex + 1);
                _currentWheelIndex += 1;
                nextWheelMessage.SetValue(STEP_INDEX_KEY, _currentWheelIndex + 1);
                nextWheelMessage.DynamicActions.Add(START_WHEEL_KEY, StartWheelAnimation(_currentWheelIndex));
                // Seventeen arrow ids formatted with the new zero-based index; Select is deferred,
                // so the field is read when the sequence is enumerated.
                nextWheelMessage.SetValue(ARROWS, Enumerable.Range(0, 17).Select(i => string.Format(WHEEL_ARROW_PATTERN, _currentWheelIndex, i)));

                yield return nextWheelMessage;

                // Reached when the third wheel, index 2, is about to spin.
                if (_currentWheelIndex == 2)
                {
                    yield return new RoundMessage(MessageResult.BonusBodyBeginAnimation);
                }
            }

            // levelAmount is truncated to int before it is compared with the mega multiplier; the
            // extra increment moves the index past the wheel that hit.
            if ((int)response.levelAmount == _megaWinValue)//we are on the mega
            {
                RoundMessage megaRoundMessage = new RoundMessage(MessageResult.ShowMegaJackpot);
                ++_currentWheelIndex;
                yield return megaRoundMessage;
            }

            // On finish the message queue is stopped and cleared before the finish message, so no
            // pending wheel actions run after it.
            if (BonusGameState == BonusState.Finished)
            {
                yield return new RoundMessage(MessageResult.BonusBodyEndAnimation);

                //stop all active actions and messages
                StopMessagesQueue(true);
                ClearMessagesQuery();

                IRoundMessage finishRoundMessage = GetFinishMessage(response, (string)null);
                finishRoundMessage.SetValue(WIN_TYPE_KEY, GetWinState((int)response.levelAmount));
                int finishMessageIndex = GeFinishPopupIndex((int)response.levelAmount);
                yield return new NextRoundMessage(finishMessageIndex, finishRoundMessage);
            }
        }

        /// <summary>
        /// Picks the finish round: mini or major gives LastRoundIndex - 1, mega gives
        /// LastRoundIndex - 2, any other amount gives LastRoundIndex. Mini and major are tested
        /// first, so they win if a multiplier equals the mega one.
        /// </summary>
        private int GeFinishPopupIndex(int amount)
        {
            if (amount == _miniWinValue || amount == _majorWinValue)
            {
                return MiniGameEngine.LastRoundIndex - 1;
            }
            else if (amount == _megaWinValue)
            {
                return MiniGameEngine.LastRoundIndex - 2;
            }

            return MiniGameEngine.LastRoundIndex;
        }

        /// <summary>
        /// Mini is tested before major when the two are equal; mega and ordinary amounts give an
        /// empty string.
        /// </summary>
        private string GetWinState(int amount)
        {
            if (amount == _miniWinValue)
            {
                return "mini";
            }

            if (amount == _majorWinValue)
            {
                return "major";
            }

            return string.Empty;
        }

        /// <summary>
        /// The number of saved choices is the number of wheels already stopped, so two choices
        /// resume at wheel index 2.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            List<int> userChoices = bonusMessage.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            _currentWheelIndex = userChoices.Count;


            RoundMessage roundMessage = new RoundMessage(MessageResult.Post);
            InitializeStartMessage(roundMessage, bonusMessage);
            // Replaces the spin action that InitializeStartMessage queued, so the earlier wheels
            // are placed on their saved sectors before the next wheel spins.
            roundMessage.DynamicActions[START_WHEEL_KEY] = RestoreWheel(userChoices);
            roundMessage.SetValue(SPIN_KEY, DEFAULT_STATE);

            var dimMessage = new RoundMessage(MessageResult.Hide);
            dimMessage.SetValue(STEP_INDEX_KEY, _currentWheelIndex + 1);
            // Dims wheels 1 to _currentWheelIndex; with two choices that is wheels 1 and 2, and
            // StepIndex is 3.
            dimMessage.SetValue(WHEEL_DIM, Enumerable.Range(1, _currentWheelIndex));
            RestoreMessages.Add(dimMessage);

            return new NextRoundMessage(0, roundMessage);
        }

        /// <summary>
        /// Returns null without a scene. wheelIndex must be 0 to 2, since it indexes the
        /// three-entry arrays, and it maps to the component wheel_{wheelIndex + 1}: index 1 gives
        /// wheel_2 with 24 sectors and offset 210.
        /// </summary>
        private RotationController CreateRotationController(GameComponent scene, int wheelIndex)
        {
            if (scene == null)
            {
                return null;
            }

            return new RotationController(
                new SceneObjectRotateableAdapter(scene.FindById<GameComponent>(string.Format(WHEEL_PATTERN, wheelIndex + 1))),
                null,
                WLEEL_SECTORS_COUNT[wheelIndex],
                LUG_OFFSET_ANGLE[wheelIndex],
                scene.Game.FramePulse,
                2f);
        }

        private AbstractAction StartWheelAnimation(int wheelIndex)
        {
            // wheelIndex is captured now, so later changes to _currentWheelIndex do not affect
            // this action.
            return new FuncIntervalAction(() => StartWheel(wheelIndex), true);
        }

        /// <summary>
        /// Builds and starts a fresh controller, then switches the background and spin sounds to
        /// the wheel's one-based state, e.g. bg_1 and spin_1 for index 0; does nothing when the
        /// round has no scene.
        /// </summary>
        private void StartWheel(int wheelIndex)
        {
            var scene = MiniGameEngine.CurrentRound.Scene;

            if (scene == null)
            {
                return;
            }

            _currentRotationController = CreateRotationController(scene, wheelIndex);
            if (_currentRotationController != null)
            {
                _currentRotationController.Start(1000f);
            }

            scene.BfSearch<GameComponent>(BG_SOUND).PostStateMachineEvent(string.Format(BG_SOUND_STATE_PATTERN, wheelIndex + 1));
            scene.BfSearch<GameComponent>(WHEEL_SPIN_SOUND).PostStateMachineEvent(string.Format(SPIN_STATE_PATTERN, wheelIndex + 1));
        }

        /// <summary>
        /// Each saved choice puts the matching wheel, counting from wheel_1, on its stopped sector,
        /// and then the next wheel starts spinning; [5, 12] places wheel_1 on 5 and wheel_2 on 12,
        /// then spins wheel_3.
        /// </summary>
        private AbstractAction RestoreWheel(List<int> userChoices)
        {
            return new FuncIntervalAction(() =>
             {
                 int wheelIndex = 0;

                 foreach (var sectorIndex in userChoices)
                 {
                     var restoreRotationController = CreateRotationController(MiniGameEngine.CurrentRound.Scene, wheelIndex++);
                     if (restoreRotationController != null)
                     {
                         restoreRotationController.SetStoppedSector(sectorIndex);
                     }
                 }

                 StartWheel(wheelIndex);
             }, true);
        }

        /// <summary>
        /// The first action asks for the stop; the wait action holds the sequence until Skip is
        /// set, either when StopAsync completes or at once when there is no controller.
        /// </summary>
        private AbstractIntervalAction StopWheelAnimation(int sectorToStop, int wheelIndex)
        {
            var waitAction = new WaitAction();

            return new SequenceInterval(
                new FuncIntervalAction(() =>
                {
                    if (_currentRotationController != null)
                    {
                        // act is declared before it is assigned so the handler can remove itself,
                        // which runs OnWheelStopping once for this stop.
                        Action<float> act = null;

                        act = (t) =>
                        {
                            OnWheelStopping(t, wheelIndex);
                            if (_currentRotationController != null)
                            {
                                _currentRotationController.Stopping -= act;
                            }
                        };

                        _currentRotationController.Stopping += act;
                        _currentRotationController.StopAsync(sectorToStop, 0f).ContinueWith(t => waitAction.Skip = true);
                    }
                    else
                    {
                        waitAction.Skip = true;
                    }
                }, true),
                waitAction);
        }

        /// <summary>
        /// Subscribed to the frame pulse in Start; advances the spinning wheel each frame.
        /// </summary>
        private void OnRoundFramePulsate(float time)
        {
            if (_currentRotationController != null)
            {
                _currentRotationController.Update(time);
            }
        }

        /// <summary>
        /// Delays the stop sound state by how far time exceeds that state's length: time 2.5 with a
        /// duration of 1.0 posts stop_n after 1.5, and otherwise the state is posted at once. Does
        /// nothing without a current round.
        /// </summary>
        private void OnWheelStopping(float time, int wheelIndex)
        {
            if (MiniGameEngine.CurrentRound != null)
            {
                var sound = MiniGameEngine.CurrentRound.Scene.BfSearch<GameComponent>(WHEEL_SPIN_SOUND);
                string state = string.Format(STOP_STATE_PATTERN, wheelIndex + 1);
                var actionTime = time - sound.FindStateDuration(state);

                if (actionTime > 0)
                {
                    _gameTimer = new GameTimer(actionTime, GameTimer.TimerMode.OneTime);
                    Action onTimer = null;
                    onTimer = () =>
                     {
                         sound.PostStateMachineEvent(state);
                         _gameTimer.Elapsed -= onTimer;
                         _gameTimer.Stop();
                     };
                     _gameTimer.Elapsed += onTimer;
                }
                else
                {
                    sound.PostStateMachineEvent(state);
                }
            }
        }

        /// <summary>
        /// Frame updates are hooked up only if a round exists at this point.
        /// </summary>
        public override void Start()
        {
            if (MiniGameEngine.CurrentRound != null)
            {
                MiniGameEngine.CurrentRound.Scene.Game.FramePulse.FramePulsate += OnRoundFramePulsate;
            }

            base.Start();
        }

        /// <summary>
        /// Unhooks frame updates, releases the controller and halts any pending sound timer before
        /// the base class stops.
        /// </summary>
        public override void Stop()
        {
            if (MiniGameEngine.CurrentRound != null)
            {
                MiniGameEngine.CurrentRound.Scene.Game.FramePulse.FramePulsate -= OnRoundFramePulsate;
            }

            if (_currentRotationController != null)
            {
                _currentRotationController.Dispose();
            }

            if (_gameTimer != null)
            {
                _gameTimer.Stop();
            }

            base.Stop();
        }
    }
}
