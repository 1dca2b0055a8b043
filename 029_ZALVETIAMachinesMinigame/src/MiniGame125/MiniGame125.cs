/*
 * Runs a 15-pick bonus game that tracks how many times each of five jackpots is hit and reports
 * the results through round messages. InitializeStartMessage turns the server response into prize
 * values and lock states. Each pick passes through GetMessage, which adds one hit to the shared
 * WinProgress counter. When the game completes, a summary message marks the jackpots with three or
 * more hits and a finish message names the first jackpot with exactly three. A restore path
 * rebuilds the counter by replaying stored picks. Loading the last round starts a count-up of the
 * total win that a skip button can cut short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.MiniGame125
{
    public class MiniGame125 : MiniGamePluginWithIdleTimer
    {
        /// <summary>
        /// Hit counts live here for the whole session, restored picks included: GetMessage
        /// increments them, and the completion and finish messages read them.
        /// </summary>
        protected readonly WinProgress _progress = new WinProgress();
        /// <summary>
        /// A jackpot's state shows "show" once its count reaches this value, and GetFinishMessage
        /// looks for a count exactly equal to it.
        /// </summary>
        private const int WinStepsCount = 3;
        private const int PicksCount = 15;
        /// <summary>
        /// Duration handed to the total-win interpolation.
        /// </summary>
        private const int CountingTime = 8000;

        /// <summary>
        /// The bet is captured once at construction and scales every prize value in
        /// InitializeStartMessage.
        /// </summary>
        private readonly double _currentBet;
        private ActionActivator _actionActivator;
        private double _totalWin;

        public MiniGame125(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int miniGameId = 125)
            : base(1, miniGameId, gameService, startParams, PicksCount, game)
        {
            _currentBet = startParams.Bet.Value;
        }

        protected virtual int IdleAnimationInterval => 5000;

        public override void CreateLoadingScreen()
        {
            base.CreateLoadingScreen();
            // The activator is created here rather than in the constructor, so Stop and the final
            // animation depend on this having run first.
            _actionActivator = new ActionActivator(SlotsGame.FramePulse, null);
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse response)
        {
            initMessage.Picks = PicksCount;
            double[] bonusGamePrizes = response.bonusGamePrizes;
            List<int> values = response.values;

            // Each value is values[i] times the bet plus the flat prize, with the fraction cut off
            // by the long cast. For example, 2 × 50 + 10.5 gives 110. The values list must have at
            // least as many entries as the prize array.
            long[] arr = new long[bonusGamePrizes.Length];

            for (var i = 0; i < bonusGamePrizes.Length; i++)
                arr[i] = (long)(values[i] * _currentBet + bonusGamePrizes[i]);
            initMessage.AllValues = arr.Cast<object>();

            List<int> jackpots = new List<int>();
            List<string> states = new List<string>();
            var excludes = GetExcludes(response);

            // Exclude keys are one-based jackpot numbers stored as strings, so index 0 is dimmed
            // when the key "1" is present.
            for (int i = 0; i < bonusGamePrizes.Length; i++)
            {
                jackpots.Add(i);
                states.Add(excludes.ContainsKey((i + 1).ToString()) ? "dimmed" : "active");
            }
            initMessage.SetValue("JackpotIndexes", jackpots);
            initMessage.SetValue("JackpotLockStates", states);

            // This queued message also removes the excluded indexes from _notSelectedItems as a
            // side effect.
            RestoreMessages.Add(GetExcludedIconsMessage(excludes));
        }

        protected override void OnRoundLoaded(object sender, EventArgs e)
        {
            base.OnRoundLoaded(sender, e);
            // The count-up starts only on the final round, which ConvertResponseToMessage jumps to
            // once the game is completed.
            if (MiniGameEngine.CurrentRoundIndex == MiniGameEngine.LastRoundIndex)
                StartFinalPopupAnimation();
        }

        public override void Stop()
        {
            base.Stop();
            _actionActivator.Stop();
        }

        private void StartFinalPopupAnimation()
        {
            var backButton = MiniGameEngine.CurrentRound.Scene.FindById("back_button");
            var skipButton = MiniGameEngine.CurrentRound.Scene.FindById("skip_button");
            var totalWinTxt = MiniGameEngine.CurrentRound.Scene.FindById("totalWin_text");

            // While counting, skip is shown and back is hidden. Both the skip click and Done
            // reverse this.
            EnableSkip(skipButton, backButton, true);

            skipButton.SubscribeOnClicked(() =>
            {
                EnableSkip(skipButton, backButton, false);
                _actionActivator.End();
            });
            var action = new InterpolateIntervalAction<double>().WithParameters(CountingTime, 0d, _totalWin, MathHelper.LinearInterpolation);
            // Intermediate values are rounded for display, and Done then writes the exact total.
            action.ValueChange += x => { totalWinTxt.GetFormattedTextLine().Text = Math.Round(x).ToCommaSeparatedString(); };
            action.Done += () =>
            {
                EnableSkip(skipButton, backButton, false);
                totalWinTxt.GetFormattedTextLine().Text = _totalWin.ToCommaSeparatedString();
            };

            _actionActivator.Action = action;
            _actionActivator.Start();
        }

        private void EnableSkip(GameComponent skipButton, GameComponent backButton, bool value)
        {
            skipButton.Visible = value;
            skipButton.SetIsTouchable(value);
            backButton.Visible = !value;
            backButton.SetIsTouchable(!value);
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            base.OnUserSelection(sender, e);
            // Removes the picked index from the items still open for selection.
            _notSelectedItems.Remove(e.Index);
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse restore)
        {
            var restoreMessage = new RoundMessage(MessageResult.Init);
            InitializeStartMessage(restoreMessage, restore);
            // The two lists are read in parallel, so icon i pairs with choice i. If either list is
            // absent, no picks are replayed.
            var userChoises = restore.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            var restore_icons = restore.GetAdditionalValueList<int>("RESTORE_ICONS");
            if (restore_icons != null && userChoises != null)
                for (int i = 0; i < restore_icons.Count; i++)
                {
                    // The synthetic response carries the stored icon as levelAmount, so GetMessage
                    // counts it in _progress again.
                    var restoreResponse = new BonusLevelResponse
                    {
                        levelAmount = restore_icons[i],
                        userSelection = userChoises[i]
                    };
                    _notSelectedItems.Remove(userChoises[i]);
                    RestoreMessages.Add(GenerateRestoreMessage(restoreResponse));
                }
            return new NextRoundMessage(0, restoreMessage);
        }

        private IMessageCore GenerateRestoreMessage(BonusLevelResponse response)
        {
            return GetMessage(response, MessageResult.PostInit);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            // This message always comes first. Building it records the current hit before the
            // completion branch reads the counts.
            yield return GetMessage(response, MessageResult.NewRound);

            if (BonusGameState == BonusState.GameCompleted)
            {
                StopTimer();

                // The total is stored for the count-up that runs when the last round loads.
                _totalWin = response.totalWin;

                var steps = _progress.GetSteps();

                yield return new RoundMessage(MessageResult.GameCompleted)
                {
                    AllValues = response.icons.Select(WinProgress.GetWinId).Cast<object>(),
                    OtherValues = steps.Select(x => x < WinStepsCount ? "default" : "show")
                };

                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response));

                // This runs only if the caller keeps enumerating past the final yield.
                SendProgressiveCompletedEvent();
            }
        }

        private Dictionary<string, List<int>> GetExcludes(BonusLevelResponse response)
        {
            // When the key is missing, an empty dictionary is used, so every jackpot stays active.
            return response.GetAdditionalValue<Dictionary<string, List<int>>>("EXCLUDES", new Dictionary<string, List<int>>());
        }

        private IMessageCore GetExcludedIconsMessage(Dictionary<string, List<int>> excludes)
        {
            var jackpots = new List<int>();
            var indexes = new List<int>();
            foreach (var kvValue in excludes)
            {
                // The key "2" becomes jackpot 1. A non-numeric key makes int.Parse throw.
                int jackpot = int.Parse(kvValue.Key) - 1;
                foreach (var index in kvValue.Value)
                {
                    jackpots.Add(jackpot);
                    indexes.Add(index);
                    _notSelectedItems.Remove(index);
                }
            }

            var ret = new RoundMessage(MessageResult.ReloadConfig)
            {
                SelectionArgs = new SelectionEventArgs(indexes, -1)
            };
            ret.SetValue("ExcludedJackpots", jackpots);
            ret.SetValue("ExcludedIndexes", indexes);
            return ret;
        }

        protected virtual IMessageCore GetMessage(BonusLevelResponse response, MessageResult result)
        {
            // Readin must run before GetSteps so that the reported progress includes this pick.
            int winId = _progress.Readin(response);
            var steps = _progress.GetSteps();

            var ret = new RoundMessage(result)
            {
                SelectionArgs = GetSelectionArgs(response.userSelection)
            };
            ret.SetValue("WinId", winId);
            ret.SetValue("WinProgress", steps);

            return ret;
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            List<int> steps = _progress.GetSteps();

            var ret = new RoundMessage(MessageResult.Init);
            ret.SetValue("TotalWinResult", response.totalWin);
            // FindIndex returns the first jackpot with exactly three hits, or -1 when there is
            // none, which GetFinishJackpotState maps to its default case.
            ret.SetValue("WinState", GetFinishJackpotState(steps.FindIndex(x => x == WinStepsCount)));
            return ret;
        }

        /// <summary>
        /// Maps 0 to 4 to text ids. Any other value, including -1, gives "mini_txt".
        /// </summary>
        protected virtual string GetFinishJackpotState(int jackpotId)
        {
            switch (jackpotId)
            {
                case 0:
                    return "mini_txt";
                case 1:
                    return "minor_txt";
                case 2:
                    return "major_txt";
                case 3:
                    return "grand_txt";
                case 4:
                    return "mega_txt";
                default:
                    return "mini_txt";
            }
        }
    }
}
