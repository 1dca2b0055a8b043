/*
 * Runs bonus minigame 85, in which each pick feeds one of four persons and the result is drawn
 * from the per-person pick counts. ConvertResponseToMessage turns each server response into round
 * messages and advances the _eatPositions counters. CreateRestoreMessages replays saved picks
 * through that same method so the counters match the interrupted session. Once the bonus state is
 * Restore, each response also yields reveal, optional win and finish rounds. OnRoundReady then
 * starts the first interactive round.
 */
using ZALVETIA.Machines.Slot.Events.TopPanelEvents;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Events;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// Hides the top panel for as long as the minigame runs and shows it again when the minigame
    /// stops.
    /// </summary>
    public class MiniGame85 : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Persons are addressed 1 to 4 by levelAmount, so the value 5 falls outside the person
        /// range and selects the follow-me branch.
        /// </summary>
        private const int PERSONS_COUNT = 4;
        private const int WILD_INDEX = 5;
        private const int ITEMS_COUNT = 14;
        
        private const string LIST_EAT_INDEXES = "listEatIndexes";
        private const string LIST_PERSONS_INDEXES = "listPersonsIndexes";
        private const string PERSON_INDEX = "personIndex";
        private const string EAT_INDEX = "eatIndex";
        private const string BORDER_STATE = "borderState";
        
        private const string DEFAULT_STATE = "default";
        private const string LOOP_STATE = "loop";

        /// <summary>
        /// Per-person pick counters, where slot p-1 holds how many times person p has been picked.
        /// Each counter's value before it is incremented becomes that pick's EAT_INDEX.
        /// </summary>
        private readonly int[] _eatPositions = new int[PERSONS_COUNT];
        /// <summary>
        /// Set only during restore and cleared in OnRoundReady, so the restored round is started
        /// once and the automatic ButtonsReady step is skipped.
        /// </summary>
        private bool _isRestored;

        /// <summary>
        /// Last non-null prize value list received. It is kept between responses so that later
        /// reveals and the win calculation still have data.
        /// </summary>
        private List<int> _values;

        public MiniGame85(IGameService gameService, MinigameStartParams startParams, SlotsGame game) :
            base(1, 85, gameService, startParams, game)
        {
        }

        public override void Start()
        {
            base.Start();
            EventAggregator.SendMessageAsync(new TopPanelVisible(false));
        }

        public override void Stop()
        {
            base.Stop();
            EventAggregator.SendMessageAsync(new TopPanelVisible(true));
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            _isRestored = true;

            // The two restore lists are read pairwise by index, so RESTORE_CHOISES needs at least
            // as many entries as RESTORE_ICONS.
            var userSelections = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var levelAmounts = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");

            _values = bonusMessage.values;

            for (var index = 0; index < levelAmounts.Count; index++)
            {
                var response = new BonusLevelResponse
                {
                    levelAmount = levelAmounts[index],
                    userSelection = userSelections[index],
                };

                // Replaying each saved pick rebuilds _eatPositions. The generated messages are
                // queued instead of being shown live.
                foreach (var m in ConvertResponseToMessage(response, 0))
                {
                    RestoreMessages.Add(m);
                }
            }

            var bonusRoundMessage = new RoundMessage(MessageResult.BonusGameChoise);
            PrepareBonusGame(bonusRoundMessage, bonusMessage);

            return new NextRoundMessage(BonusStep.ButtonsReady, bonusRoundMessage);
        }

       
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            PrepareBonusGame(initMessage, bonusMessage);
            base.InitializeStartMessage(initMessage, bonusMessage);
        }

        private void PrepareBonusGame(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            UpdateValues(initMessage, bonusMessage);
            initMessage.Picks = ITEMS_COUNT;
            initMessage.SetValue(LIST_PERSONS_INDEXES, Enumerable.Range(1, PERSONS_COUNT));
        }

        private void UpdateValues(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            if (bonusMessage.values != null)
            {
                _values = bonusMessage.values;
            }

            // When the response carries no values, the cached list from an earlier response is
            // reused.
            initMessage.AllValues = _values.Cast<object>();
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            // The round is built from the raw levelAmount, before a negative value is mapped to
            // the wild index below.
            var round = GetRoundMessage((int)response.amount, 0, (int)response.levelAmount, response.userSelection);
            var levelAmount = (int)response.levelAmount;
            if (levelAmount < 0)
            {
                levelAmount = WILD_INDEX;
            }

            // levelAmount 5 is reached either from the server directly or from a negative value.
            // It shows every person together with their current counters instead of recording a
            // pick.
            if (levelAmount == _eatPositions.Length + 1)
            {
                round.Result = MessageResult.BonusGameShowFollowMe;
                UpdateValues(round, response);

                round.SetValue(LIST_PERSONS_INDEXES, Enumerable.Range(1, PERSONS_COUNT));
                round.SetValue(LIST_EAT_INDEXES, new List<int>(_eatPositions));
            }
            else
            {
                // Example: picking person 2 for the second time gives index 1 and raises the
                // counter to 2.
                var index = _eatPositions[levelAmount - 1];
                _eatPositions[levelAmount - 1]++;

                round.Result = BonusGameState == BonusState.Restore ? MessageResult.BonusGameContinue : MessageResult.BonusGameChoise;

                round.SetValue(PERSON_INDEX, levelAmount);
                round.SetValue(EAT_INDEX, index);
                // Loop when the next pick for this person would complete the win pattern, which
                // IsNextStepWin decides.
                round.SetValue(BORDER_STATE, IsNextStepWin(index, levelAmount) ? LOOP_STATE : DEFAULT_STATE);
            }

            yield return round;

            if (BonusGameState == BonusState.Restore)
            {
                // A big win needs person 4 to have been picked four times. The counter of person 4
                // is checked against PERSONS_COUNT.
                var isBigWin = _eatPositions.Last() == PERSONS_COUNT;

                var icons = response.icons;
                for (int i = 0; i < icons.Count; i++)
                {
                    // The icons list is changed in place, so a -1 wild marker becomes WILD_INDEX
                    // in the response itself.
                    if (icons[i] == -1)
                    {
                        icons[i] = WILD_INDEX;
                    }
                }

                var showRound = GetRoundMessage(0, 0, 0, response.userSelection);
                showRound.Result = MessageResult.BonusGameRevealing;
                showRound.AllValues = icons.Cast<object>();
                yield return showRound;

                if (isBigWin)
                {
                    var winRound = new RoundMessage(MessageResult.BonusGameWin);
                    // With values [3, 7, 2], max becomes 7. Min stays 0, because the else-if only
                    // lowers it for values below the running minimum, which starts at zero.
                    var minValue = 0;
                    var maxValue = _values.First();
                    for (var index = 0; index < _values.Count(); index++)
                    {
                        if (_values[index] > maxValue)
                        {
                            maxValue = _values[index];
                        }
                        else if (_values[index] < minValue)
                        {
                            minValue = _values[index];
                        }
                    }

                    winRound.SelectedValue = minValue;
                    winRound.TotalWin = maxValue;

                    yield return winRound;
                }

                var bonusFinishRound = new RoundMessage(MessageResult.BonusGameFinishBase);
                yield return bonusFinishRound;

                var finishRound = GetFinishMessage(response, null);
                // The finish message carries WinType, "win" or "lose", as decided by isBigWin.
                finishRound.SetValue("WinType", isBigWin ? "win" : "lose");
                yield return new NextRoundMessage(BonusStep.FinishBonus, finishRound);
            }
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            // On a fresh session only, the start round at index 0 moves on straight to the
            // buttons-ready state.
            if (!_isRestored && MiniGameEngine.CurrentRoundIndex == 0 &&
                e.RoundContext.Result == MessageResult.BonusGameStart)
            {
                MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.BonusGameButtonsReady),
                    false
                );

                return;
            }

            if (_isRestored)
            {
                _isRestored = false;
                MiniGameEngine.CurrentRound.Start();
            }
        }

        private static bool IsNextStepWin(int currentStepIndex, int indexPerson)
        {
            // Persons 1 to 3 return true when the current pick index is 1, and person 4 when it is
            // 2. That means the next pick is the second pick for persons 1 to 3 and the fourth
            // pick for person 4.
            return indexPerson==PERSONS_COUNT && currentStepIndex == 2 || indexPerson<PERSONS_COUNT && currentStepIndex == 1;
        }
    }
}
