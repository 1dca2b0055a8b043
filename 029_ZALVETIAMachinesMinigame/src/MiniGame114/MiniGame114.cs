/*
 * Runs a pick-and-reveal jackpot minigame with 20 picks, where three picks of the same jackpot
 * level win that jackpot. Each server response goes through WinResult.Parse and WinProgress, which
 * count picks per jackpot level, and then becomes round messages for the engine. Restored sessions
 * replay saved picks through the same path, so the counts are rebuilt. Between picks, a scene
 * ticker fires about once a second and drives a random idle animation on a pick that is still
 * unchosen. The ticker and the back button are wired up in OnRoundReady on the first round, and
 * the ticker is unhooked on success or in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using System.Collections;
using Slots.Common.API.Model;
using Evtero.Scene.V3.Widgets;
using Evtero.Components;
using Evtero.Ext;

namespace ZALVETIA.Machines.Minigame.MiniGame114
{
    public class MiniGame114 : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Adds one to a jackpot level's count each time a response is read in, so calling Readin
        /// more than once for the same pick counts it twice.
        /// </summary>
        public class WinProgress : MiniGameWinProgress
        {
            public WinProgress(int stepsCount) : base(stepsCount) { }

            public override IMiniGameWinResult Readin(BonusLevelResponse response)
            {
                var result = WinResult.Parse((int)response.levelAmount);

                _steps[result.Id]++;
                return result;
            }
            
        }

        /// <summary>
        /// Turns a server level amount into a zero-based jackpot index and a display name.
        /// </summary>
        internal class WinResult : IMiniGameWinResult
        {
            public int Id { get; }

            public string Name { get; }

            private WinResult(int id, string name)
            {
                Id = id;
                Name = name;
            }

            /// <summary>
            /// Maps 1 to 4 onto ids 0 to 3, for example 3 gives Id 2 "major". Any other value
            /// throws ArgumentException.
            /// </summary>
            public static WinResult Parse(long value)
            {
                switch (value)
                {
                    case 1:
                        return new WinResult(0, "mini");
                    case 2:
                        return new WinResult(1, "minor");
                    case 3:
                        return new WinResult(2, "major");
                    case 4:
                        return new WinResult(3, "mega");
                    default:
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// A scene object that turns frame callbacks into a roughly once-a-second RunIdleAnim
        /// event, measured in game time.
        /// </summary>
        private class Ticker : SceneObject
        {
            public event Action RunIdleAnim;

            private const int DELAY = 1;

            private double _timeToSend;

            private GameTime _time;

            public Ticker(Game game) : base(game)
            {

            }

            /// <summary>
            /// Does nothing until Update has stored a GameTime. After that it fires when total time
            /// is more than one second past the last firing. Because _timeToSend starts at 0, the
            /// first event comes once total time passes 1 second.
            /// </summary>
            public override void Draw(RenderContext renderContext)
            {
                base.Draw(renderContext);
                if (_time == null)
                {
                    return;
                }
                var newTime = _time.TotalTime.TotalSeconds;
                if (newTime <= _timeToSend + DELAY)
                {
                    return;
                }
                _timeToSend = newTime;
                RunIdleAnim?.Invoke();
            }

            public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel,
                params AbstractModel[] customModels)
            {
                base.Update(time, transformModel, colorModel, customModels);
                _time = time;
            }
        }

        protected const int MegaJackpotFinishPopupId = 1;
        protected const int MajorJackpotFinishPopupId = 2;
        protected const int MinorJackpotFinishPopupId = 3;
        protected const int MiniJackpotFinishPopupId = 4;
        /// <summary>
        /// The number of picks of one jackpot level needed to win it.
        /// </summary>
        protected const int WinStepsCount = 3;
        protected const int PicksCount = 20;
        /// <summary>
        /// The number of ticker events an idle cycle lasts after it starts.
        /// </summary>
        private const int IdleAnimationDuration = 3;
        
        private Ticker _ticker;
        private ButtonNode _backToGameButton;
        private int _idleIterationsCounter;
        private bool _isIdleRun;
        private int _idleAnimatonTimeCounter;

        protected double _currentBet;
        /// <summary>
        /// Gets 4 step slots, the value of MiniJackpotFinishPopupId, one for each of the jackpot
        /// ids 0 to 3.
        /// </summary>
        protected readonly WinProgress _progress = new WinProgress(MiniJackpotFinishPopupId);
        protected readonly string[] _idleAnimationsIds = {"jump", "wiggle"};
        /// <summary>
        /// The pick indices 0 to 19 not yet chosen. Idle animations are only aimed at these.
        /// </summary>
        protected List<int> _notSelectedValues = new List<int>(Enumerable.Range(0, PicksCount));
        protected Random _random = new Random();

        public MiniGame114(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int miniGameId = 114) : base(1, miniGameId, gameService, startParams, game)
        {
            _currentBet = startParams.Bet.Value;
        }

        /// <summary>
        /// Each tile value is values[i] * bet + bonusGamePrizes[i], cut to a long. For example,
        /// value 5, bet 2 and prize 10 give 20. values must be at least as long as bonusGamePrizes.
        /// </summary>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse response)
        {
            initMessage.Picks = PicksCount;
            var multipliers = response.bonusGamePrizes;
            var values = response.values;
            var result = new long[multipliers.Length];
            for (var i = 0; i < multipliers.Length; i++)
            {
                result[i] = (long)(values[i] * _currentBet + multipliers[i]);
            }
            initMessage.AllValues = result.Cast<object>();
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            base.OnRoundReady(sender, e);
            // The null check on the button means the ticker is created and the handlers are
            // attached only on the first ready round, so the events are not subscribed twice.
            if (_backToGameButton == null)
            {
                _ticker = new Ticker(MiniGameEngine.CurrentRound.Scene.Game);
                _ticker.RunIdleAnim += TryRunIdle;
                MiniGameEngine.CurrentRound.Scene.AddChild(_ticker);
                _backToGameButton = MiniGameEngine.CurrentRound.Scene.FindById<ButtonNode>("x_button");
                _backToGameButton.Clicked += OnBackToGameClicked;
            }
        }

        private void OnBackToGameClicked()
        {
            MiniGameEngine.CurrentRound.Scene.FindById<ControlNode>("pick_a_mahal").PostStateMachineEventAsync("delay");
        }

        /// <summary>
        /// Runs once per ticker event. A cycle starts on one tick, counts three more ticks, and
        /// resets on the fourth, so a cycle spans four events. When a cycle starts, the iteration
        /// count is compared with a fresh random 1 to 3. The idle message is sent once the count
        /// reaches it, and ProceedIdleMessage then sets the count back to 0.
        /// </summary>
        private void TryRunIdle()
        {
            if (IsDisposed)
            {
                return;
            }
            if (_isIdleRun)
            {
                _idleAnimatonTimeCounter++;
            }
            else
            {
                _isIdleRun = true;
                _idleIterationsCounter++;
                if (_idleIterationsCounter >= _random.Next(1, 4))
                {
                    ProceedIdleMessage();
                }
            }
            if (_idleAnimatonTimeCounter >= IdleAnimationDuration)
            {
                _isIdleRun = false;
                _idleAnimatonTimeCounter = 0;
            }
        }

        protected void ProceedIdleMessage()
        {
            if (IsDisposed)
            {
                return;
            }
            _idleIterationsCounter = 0;
            var message = new RoundMessage(MessageResult.UserAction);
            message.Result = MessageResult.Jump;
            // Picks "jump" or "wiggle" at random, and picks a random unchosen tile to play it on.
            message.SetValue("AnimId", _idleAnimationsIds[_random.Next(0, _idleAnimationsIds.Length)]);
            message.SetValue("IdleId", _notSelectedValues[_random.Next(0, _notSelectedValues.Count)]);
            MiniGameEngine.ProceedMessage(message, false);
        }

        public override void Dispose()
        {
            if (_ticker != null)
            {
                _ticker.RunIdleAnim -= TryRunIdle;
            }
            base.Dispose();
        }

        /// <summary>
        /// Rebuilds the start message, then replays each saved pick. icons[i] is the jackpot level
        /// and levels[i] is the chosen pick index, read in parallel by icons.Count. Each replay
        /// goes through GetMessage, so the progress counts match the saved state.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse restore)
        {
            var initMessage = new RoundMessage(MessageResult.UserAction);
            InitializeStartMessage(initMessage, restore);
            var levels = restore.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            var icons = restore.GetAdditionalValueList<int>("RESTORE_ICONS");
            if (icons != null && levels != null)
            {
                for (var i = 0; i < icons.Count; i++)
                {
                    var item = new BonusLevelResponse
                    {
                        levelAmount = icons[i],
                        userSelection = levels[i]
                    };
                    _notSelectedValues.Remove(levels[i]);
                    RestoreMessages.Add(GenerateRestoreMessage(item, item.userSelection));
                }
            }
            return new NextRoundMessage(0, initMessage);
        }

        protected IMessageCore GenerateRestoreMessage(BonusLevelResponse response, int localSelection)
        {
            return GetMessage(response, localSelection, MessageResult.Reveal);
        }

        /// <summary>
        /// Because this is an iterator, nothing runs until the engine enumerates it, including the
        /// removal from _notSelectedValues and the progress count. The steps are read after
        /// GetMessage has counted the current pick.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            _notSelectedValues.Remove(localSelection);
            var message = GetMessage(response, localSelection, MessageResult.SpinResult);
            yield return new RoundMessage(MessageResult.UserAction);
            yield return message;

            var steps = _progress.GetSteps();
            // On success the idle animation is stopped. All icons are revealed as jackpot ids, and
            // each level is marked "show" only if its count reached 3.
            if (BonusGameState == BonusState.Success)
            {
                if (_ticker != null)
                {
                    _ticker.RunIdleAnim -= TryRunIdle;
                }
                yield return new RoundMessage(MessageResult.SetValue)
                {
                    AllValues = response.icons.Select(WinResult.Parse).Select(x => (object)x.Id),
                    OtherValues = steps.Select(x => x < WinStepsCount ? "default" : "show")
                };
                // Opens the popup for the first level whose count is exactly 3. If none is,
                // FindIndex gives -1 and GetFinishPopupId throws.
                yield return new NextRoundMessage(GetFinishPopupId(steps.FindIndex(val => val == WinStepsCount)), GetFinishMessage(response));
            }
        }

        /// <summary>
        /// Calls Readin, which counts this pick toward its jackpot level, then attaches the level
        /// id, its name, its new count and the counts for all levels.
        /// </summary>
        protected IMessageCore GetMessage(BonusLevelResponse response, int localSelection, MessageResult result)
        {
            var winResult = _progress.Readin(response);
            var winProgress = _progress.GetSteps();
            var message = new RoundMessage(result)
            {
                SelectionArgs = GetSelectionArgs(response.userSelection)
            };
            message.SetValue("WinId", winResult.Id);
            message.SetValue("WinResult", winResult.Name);
            message.SetValue("WinStep", _progress.GetStep(winResult));
            message.SetValue("WinProgress", winProgress);
            return message;
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            var message = new RoundMessage(MessageResult.UserAction);
            message.SetValue("TotalWinResult", response.totalWin);
            return message;
        }

        /// <summary>
        /// Maps jackpot ids in reverse, so id 3 gives popup 1 and id 0 gives popup 4. Any other id
        /// throws ArgumentException.
        /// </summary>
        protected int GetFinishPopupId(int jackpotId)
        {
            switch (jackpotId)
            {
                case 3: return MegaJackpotFinishPopupId;
                case 2: return MajorJackpotFinishPopupId;
                case 1: return MinorJackpotFinishPopupId;
                case 0: return MiniJackpotFinishPopupId;
                default: throw new ArgumentException();
            }
        }
    }
}
