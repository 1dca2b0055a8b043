/*
 * Runs a pick bonus over GetItemsCount() items (ten here). Each server response removes the picked
 * index from the unpicked list, lowers the remaining picks and yields a next-round message. When
 * the bonus state is END, it also yields a reveal of the unpicked items and a finish message with
 * a total-win formula. InitializeStartMessage (fresh start) or CreateRestoreMessages (resume) must
 * run first, because each sets the pick count from bonusMaxLevel and builds the unpicked index
 * list that ConvertResponseToMessage uses. Start and Stop hide and show the top panel around the
 * game, and once the game has ended the main sound node is muted on round load.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot115
{
    using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
    using ZALVETIA.Machines.Slot.Events.TopPanelEvents;
    using MinigameEngine.Core.Messaging;
    using MinigameEngine.Infrastructure.Messaging;
    using Evtero.Ext;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common;
    using Slots.Common.API.Model.Machine;
    using Slots.Common.Machines;
    using Slots.Common.Plugin;
    using Slots.Common.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class MiniGame115 : MiniGamePluginV3
    {
        private int _picksTotal;
        /// <summary>
        /// Ascending indexes 0 to GetItemsCount()-1 that are still unpicked. It is rebuilt by
        /// InitializeStartMessage or CreateRestoreMessages and is null until one of them runs.
        /// Removals keep the ascending order that the early break in GetRoundFinishMessage relies
        /// on.
        /// </summary>
        private List<int> _notSelectedIndexes;
        /// <summary>
        /// Starts at bonusMaxLevel and drops by one for each processed response; on restore the
        /// already revealed icons are subtracted first.
        /// </summary>
        protected int _picksLeft;
        /// <summary>
        /// Starts at 1 rather than 0, and CreateRestoreMessages adds each non-negative restored
        /// icon value, so restored values 2 and 3 give 6.
        /// </summary>
        protected double _totalWin;

        public MiniGame115(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 115, gameService, startParams, game)
        {
            _totalWin = 1;
        }

        /// <summary>
        /// Получить количество иконок
        /// </summary>
        protected virtual int GetItemsCount()
        {
            // Ten items, so the unpicked list starts as 0 to 9; a derived class can override this
            // to change the board size.
            return 10;
        }

        protected override string GetConfigFileName()
        {
            return "bonus/config.xml";
        }

        /// <summary>
        /// Получить форматированную строку с значением-
        /// </summary>
        /// <param name="value">Значени</param>
        protected virtual object GetFormattedValue(double value)
        {
            // Used both for the picked value and for the reveal of unpicked values, so an override
            // changes both.
            return value.ToShortenedString(3, "#,0");
        }

        public override void Start()
        {
            base.Start();
            // The base start runs first and the top panel is then hidden asynchronously; Stop
            // shows it again in the same order.
            EventAggregator.SendMessageAsync(new TopPanelVisible(false));
        }

        public override void Stop()
        {
            base.Stop();
            EventAggregator.SendMessageAsync(new TopPanelVisible(true));
        }

        public override void CreateLoadingScreen()
        {
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            // Because this method is an iterator, these state changes run only when the caller
            // starts enumerating, not when the method is called. Removing an index that is not in
            // the list leaves the list unchanged, but the pick count still drops.
            _notSelectedIndexes.Remove(response.userSelection);
            _picksLeft--;

            yield return GetNextRoundMessage(response);

            // On the final response two more messages follow: the reveal of unpicked items, and
            // the finish message placed at the engine's last round index.
            if (BonusGameState == BonusState.END)
            {
                yield return GetRoundFinishMessage(response);
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response));

                // Runs only if the caller keeps enumerating past the third message; a caller that
                // stops early skips this event.
                SendProgressiveCompletedEvent();
            }
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            var message = base.GetFinishMessage(response, formula);
            Math.Round((double)response.amount);
            // Divides the total by the multiplier to show the base win, so a total of 500 with
            // multiplier 5 reads 100 X 5 = 500, each number comma-separated.
            string totalWinFormula = $"{(response.totalWin / response.multiplayer).StringSeparatedByCommaFromNumber()} X {response.multiplayer.StringSeparatedByCommaFromNumber()} = {response.totalWin.StringSeparatedByCommaFromNumber()}";

            message.SetValue("totalWin", response.totalWin);
            message.SetValue("formula", totalWinFormula);

            return message;
        }

        /// <summary>
        /// Заполнить сообщение стартового раунда
        /// </summary>
        private void FillRoundInitMessage(IRoundMessage message, BonusLevelResponse response)
        {
            // Called before restored picks are subtracted, so the start message shows the full
            // pick count.
            message.SetValue("winAmount", _totalWin);

            message.SetValue("picksCount", _picksLeft);
        }

        /// <summary>
        /// Получить сообщение о запуске следующего раунда
        /// </summary>
        private IRoundMessage GetNextRoundMessage(BonusLevelResponse response)
        {
            var selectionMessage = new RoundMessage(MessageResult.COMMAND)
            {
                Result = MessageResult.NEXT_ROUND
            };

            selectionMessage.SetValue("selectedIndex", response.userSelection);
            // The picked cell shows its formatted level amount and animates coins only when that
            // amount is positive; the win shown is the response multiplier, not _totalWin.
            selectionMessage.SetValue("selectedValue", GetFormattedValue(response.levelAmount));
            selectionMessage.SetValue("selectedState", "win");
            selectionMessage.SetValue("coinsState", response.levelAmount > 0 ? "anim" : "static");
            selectionMessage.SetValue("notSelectedIndexes", _notSelectedIndexes);
            selectionMessage.SetValue("picksCount", _picksLeft);
            selectionMessage.SetValue("winAmount", response.multiplayer);
            selectionMessage.SetValue("touchableState", true);

            selectionMessage.SelectionArgs = GetSelectionArgs(response.userSelection);

            return selectionMessage;
        }

        /// <summary>
        /// Получить сообщение завершения раунда
        /// </summary>
        private IRoundMessage GetRoundFinishMessage(BonusLevelResponse response)
        {
            var selectionMessage = new RoundMessage(MessageResult.COMMAND)
            {
                Result = MessageResult.FINISH
            };

            var notSelectedValues = new List<string>();
            var notSelectedStates = new List<string>();

            if (response.icons != null)
            {
                // Walks the unpicked indexes in ascending order and stops at the first one past
                // the end of response.icons, since every later index is larger. With 8 icons and
                // unpicked [3, 9], only index 3 gets a value, so the value and state lists can be
                // shorter than the index list. With no icons both lists stay empty.
                for (int index = 0; index < _notSelectedIndexes.Count; ++index)
                {
                    int currentIndex = _notSelectedIndexes[index];
                    if (currentIndex >= response.icons.Count)
                    {
                        break;
                    }

                    // Each unpicked value is shown as X followed by the formatted number, and is
                    // dimmed.
                    notSelectedValues.Add("X" + GetFormattedValue(response.icons[currentIndex]).ToString());
                    notSelectedStates.Add("dim");
                }
            }

            selectionMessage.SetValue("notSelectedIndexes", _notSelectedIndexes);
            selectionMessage.SetValue("notSelectedValues", notSelectedValues);
            selectionMessage.SetValue("notSelectedStates", notSelectedStates);

            return selectionMessage;
        }

        /// <summary>
        /// Создание сообщения восстановления раундов
        /// </summary>
        /// <param name="bonusMessage">Сообщение запуска бонуса</param>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var startMessage = new RoundMessage(MessageResult.COMMAND) { Result = MessageResult.START };

            // Both counters start from bonusMaxLevel and the revealed picks are taken off below:
            // with 5 levels and 2 restored icons, the start message shows 5 and the uncover
            // message shows 3.
            _picksTotal = _picksLeft = bonusMessage.bonusMaxLevel;

            FillRoundInitMessage(startMessage, bonusMessage);

            _picksLeft -= bonusMessage.icons.Count;

            var selectedIndices = new List<int>();
            var selectedValues = new List<object>();
            var selectedStates = new List<string>();

            for (int i = 0; i < bonusMessage.icons.Count; i++)
            {
                // Negative icon values are still shown, but they are not added to the total.
                if (bonusMessage.icons[i] >= 0)
                {
                    _totalWin += bonusMessage.icons[i];
                }

                selectedValues.Add(GetFormattedValue(bonusMessage.icons[i]));
                selectedStates.Add("win");
            }

            // Rebuilt here because a restore runs instead of InitializeStartMessage.
            _notSelectedIndexes = Enumerable.Range(0, GetItemsCount()).ToList();

            // Chosen indexes come from userChoices while their values come from icons, so the two
            // lists pair up by position.
            for (int i = 0; i < bonusMessage.userChoices.Count; i++)
            {
                int selectedIndex = bonusMessage.userChoices[i];
                _notSelectedIndexes.Remove(selectedIndex);
                selectedIndices.Add(selectedIndex);
            }

            var uncoverBonusMessage = new RoundMessage(MessageResult.COMMAND) { Result = Constants.MESSAGE_RESULT_BONUS_UNCOVER };

            uncoverBonusMessage.SetValue("selectedIndexes", selectedIndices);
            uncoverBonusMessage.SetValue("selectedValues", selectedValues);
            uncoverBonusMessage.SetValue("selectedStates", selectedStates);
            uncoverBonusMessage.SetValue("winAmount", _totalWin);
            uncoverBonusMessage.SetValue("picksCount", _picksLeft);
            uncoverBonusMessage.SetValue("coinsState", _totalWin > 0 ? "anim" : "static");

            uncoverBonusMessage.SelectionArgs = new SelectionEventArgs(selectedIndices);

            // The uncover message is queued for replay after the start message, which is returned
            // as round 0.
            RestoreMessages.Add(uncoverBonusMessage);

            return new NextRoundMessage(0, startMessage);
        }

        /// <summary>
        /// Инициализация стартового раунда
        /// </summary>
        /// <param name="initMessage">Сообщение стартового раунда</param>
        /// <param name="bonusMessage">Сообщение запуска бонуса</param>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);

            _picksTotal = _picksLeft = bonusMessage.bonusMaxLevel;

            _notSelectedIndexes = Enumerable.Range(0, GetItemsCount()).ToList();

            FillRoundInitMessage(initMessage, bonusMessage);
        }

        protected override void OnRoundLoaded(object sender, EventArgs e)
        {
            base.OnRoundLoaded(sender, e);

            // Once the game has ended, the main sound node is muted; if the scene has no such
            // node, nothing is sent.
            if (BonusGameState == ZALVETIA.Machines.BonusState.END)
            {
                var sound = Scene.FindById<Evtero.Scene.V3.AbstractNode>("sound_main");
                sound?.PostStateMachineEventAsync("mute");
            }
        }
    }
}
