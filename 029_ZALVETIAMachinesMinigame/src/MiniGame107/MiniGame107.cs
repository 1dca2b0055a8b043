/*
 * Runs bonus game 107, a pick game capped at 25 picks, and hands each pick's messages and the
 * restore state to a BurgerBuilder. Each server response first becomes the builder's ingredient
 * messages. Once the bonus state is Finished, the pending message queue is stopped and cleared.
 * Then a round message describing every unpicked icon is yielded, followed by a finish message
 * that carries the stamp and burger states.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Slots.Common;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.MiniGame107
{
    public class MiniGame107 : MiniGamePluginV3.MiniGamePluginV3
    {
        #region Fields

        /// <summary>
        /// Besides the pick count sent at start, this also sets the initial capacity of the three
        /// dim lists.
        /// </summary>
        private const int MAX_PICKS = 25;
        private readonly BurgerBuilder _burgerBuilder;

        private const string DIM_INDEXES_KEY = "DimIndexes";
        private const string DIM_VALUES_KEY = "DimValues";
        private const string DIM_STATES_KEY = "DimStates";

        private const string WIN_PATTERN = "win{0}";
        private const string STAMP_KEY = "Stamp";
        private const string BURGER_NAME_KEY = "BurgerName";

        #endregion Fields

        #region Constructors
        public MiniGame107(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 107, gameService, startParams, game)
        {
            // The lambda reads CurrentRound each time the builder calls it, so the builder sees
            // the round current at that moment, not the one at construction.
            _burgerBuilder = new BurgerBuilder(() => MiniGameEngine.CurrentRound, GetContentManager("bonus/round"));
        }
        #endregion Constructors

        #region Override Methods
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            initMessage.Picks = MAX_PICKS;
            initMessage.SetValue("StartSoundState", "sound");
            initMessage.DynamicActions.Add("CustomActions", new EmptyIntervalAction(0));
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // Restore produces a single round message at index 1, built from the bonus response
            // and the accumulated RestoreMessages.
            return new NextRoundMessage(1,
                _burgerBuilder.GetRestoredBurger(bonusMessage, RestoreMessages));
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            // The ingredient messages are yielded even for the finishing response, so the last
            // pick is shown before the final messages.
            foreach (var message in _burgerBuilder.AppendIngredient(response, GetSelectionArgs(response.userSelection)))
            {
                yield return message;
            }

            if (BonusGameState == BonusState.Finished)
            {
                // This runs only when enumeration reaches it, after the ingredient messages were
                // yielded, and clears anything still queued before the final round.
                StopMessagesQueue(true);
                ClearMessagesQuery();

                yield return GetFinalRoundMessage(response);
                var finishMessage = GetFinishMessage(response, null);

                finishMessage.SetValue(STAMP_KEY, BurgerBuilder.GetStampState(response));
                finishMessage.SetValue(BURGER_NAME_KEY, _burgerBuilder.GetBurgerState(response));

                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
            }
        }
        #endregion Override Methods

        #region Private Methods
        private IMessageCore GetFinalRoundMessage(BonusLevelResponse response)
        {
            var finalRoundMessage = new RoundMessage(MessageResult.AwardBonusWin);
            var dimIndexes = new List<int>(MAX_PICKS);
            var dimValues = new List<int>(MAX_PICKS);
            var dimStates = new List<string>(MAX_PICKS);

            // Unpicked icons are those whose position is not in userChoices; with 25 icons and two
            // choices, 23 are kept. Cast throws if an element is not an Icon.
            var dimmedIcons = response.zIcons.Cast<Icon>()
                .Where(icon => !response.userChoices.Contains(icon.position)).ToList();

            // The three lists stay parallel, so one index describes one icon.
            foreach (var icon in dimmedIcons)
            {
                dimIndexes.Add(icon.position);
                dimValues.Add(icon.value);
                // An icon of type 2 yields the state "win2".
                dimStates.Add(string.Format(WIN_PATTERN, icon.type));
            }

            finalRoundMessage.SetValue(DIM_INDEXES_KEY, dimIndexes);
            finalRoundMessage.SetValue(DIM_VALUES_KEY, dimValues);
            finalRoundMessage.SetValue(DIM_STATES_KEY, dimStates);

            return finalRoundMessage;
        }
        #endregion Private Methods
    }
}
