/*
 * Changes a wheel minigame so that, in the small bonus-event state, the wheel spin is sent without
 * its real stop animation; the stop is built only after the jackpot prize has been fetched
 * asynchronously. In every other state each override defers to the base class.
 * ConvertResponseToMessage yields the spin message and starts ProcessStopMessageAsync, which
 * stores the prize in _jackpotPrize. ProcessEndMessages later reads that field to build the
 * jackpot win, end and next-round messages and to raise the session's server balance, so it
 * depends on the stop path having finished first.
 */
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Events;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Slot.SlotCommon.Slot166;

namespace ZALVETIA.Machines.Minigame.MiniGame166
{
    public class JackpotMiniGame166 : MiniGame166
    {
        /// <summary>
        /// Set by ProcessStopMessageAsync and read by ProcessEndMessages; it stays zero until the
        /// prize event completes.
        /// </summary>
        private double _jackpotPrize;
        private readonly IGameSession _gameSession;


        public JackpotMiniGame166(IGameService gameService, IGameSession gameSession, MinigameStartParams startParams, SlotsGame game)
        : base(gameService, startParams, game)
        {
            _gameSession = gameSession;
        }


        protected override string GetConfigFileName()
        {
            return "bonus/config2.xml";
        }


        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            if (BonusGameState != BonusState.BonusEventSmall)
            {
                yield return base.GetWheelRotateMessage(response);
            }
            else
            {
                yield return GetWheelRotateMessage(response);

                // This call is not awaited, so the iterator finishes while the prize lookup is
                // still running, and the stop message reaches the engine later.
                ProcessStopMessageAsync(response);
            }
        }


        protected override RoundMessage GetWheelRotateMessage(BonusLevelResponse response)
        {
            var message = base.GetWheelRotateMessage(response);

            // Replaces the base StopWheel action with a zero-length action, so the stop animation
            // is supplied later by ProcessStopMessageAsync.
            message.DynamicActions["StopWheel"] = new EmptyIntervalAction(0);

            return message;
        }


        /// <summary>
        /// This is async void, so callers cannot await it or observe its exceptions.
        /// </summary>
        private async void ProcessStopMessageAsync(BonusLevelResponse response)
        {
            var winEvent = new JackpotGetWinEvent(response.jackpotToken);

            EventAggregator.SendMessageAsync(winEvent);

            await winEvent;

            _jackpotPrize = winEvent.Prize;

            var indexEvent = new Slot166GetJackpotIndexEvent(_jackpotPrize);

            EventAggregator.SendMessage(indexEvent);

            await indexEvent;

            var message = new RoundMessage(MessageResult.SelectBonus);

            // The target sector comes from the jackpot index relative to _currentJackpotIndex. For
            // example, index 3 with a current index of 1 asks the state provider for offset 2.
            var localCollectIndex = _stateProvider.GetSectorIndex(indexEvent.Index - _currentJackpotIndex);

            message.DynamicActions.Add("StopWheel", GetStopWheelAnimation(localCollectIndex, _wheel));

            MiniGameEngine.ProceedMessage(message);
        }


        /// <summary>
        /// In the small-event state, nothing is processed here, and ProcessEndMessages pays the
        /// jackpot instead.
        /// </summary>
        protected override void ProcessJackpotWinResult(long result)
        {
            if (BonusGameState != BonusState.BonusEventSmall)
            {
                base.ProcessJackpotWinResult(result);
            }
        }


        protected override async void ProcessEndMessages(BonusLevelResponse response)
        {
            if (BonusGameState != BonusState.BonusEventSmall)
            {
                base.ProcessEndMessages(response);
                return;
            }

            // The index is requested again for the stored prize rather than reusing the value from
            // the stop step.
            var winEvent = new Slot166GetJackpotIndexEvent(_jackpotPrize);

            EventAggregator.SendMessage(winEvent);

            await winEvent;

            var jackpotWinMessage = new RoundMessage(MessageResult.BonusJackpotWin);

            jackpotWinMessage.SetValue("WinSoundState", "win_0");

            var actionFly = GetFlyJackpotAction(winEvent.Index);

            jackpotWinMessage.DynamicActions.Add(JackpotFlyActionKey, actionFly);

            // When the engine runs this action, it sends Slot166SetJackpotEvent with the won
            // index.
            var increaseJackpotIndex = new FuncIntervalAction(() => { EventAggregator.SendMessage(new Slot166SetJackpotEvent(winEvent.Index)); }, true);

            jackpotWinMessage.DynamicActions.Add(JackpotIncreaseActionKey, increaseJackpotIndex);

            MiniGameEngine.ProceedMessage(jackpotWinMessage);

            // Both values are cast to long before adding. For example, a totalWin of 500 and a
            // prize of 1200 give 1700, which becomes both the response amount and ShareTotalWin.
            var balance = (long)response.totalWin + (long)_jackpotPrize;

            response.amount = balance;

            ShareTotalWin = balance;

            var finish = new RoundMessage(MessageResult.End);

            MiniGameEngine.ProceedMessage(finish);

            var finishMessage = GetLastRoundMessage(balance, winEvent.Index, (long)_jackpotPrize);

            var nextRound = new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);

            MiniGameEngine.ProceedMessage(nextRound);

            // Only the jackpot prize is added to the server balance here.
            var newBalance = _gameSession.ServerBalance.Balance + (long)_jackpotPrize;

            _gameSession.ServerBalance.Update(newBalance);
        }


        private IRoundMessage GetLastRoundMessage(long totalWin, int jackpotIndex, long jackpotPrize)
        {
            var result = GetFinishMessage(totalWin);

            result.SetValue("JackpotPrize", jackpotPrize);

            var coinsPrize = totalWin - jackpotPrize;

            result.SetValue("CoinsPrize", coinsPrize);

            var jackpotItemsCount = 5 + jackpotIndex;

            result.SetValue("JackpotItemsCount", jackpotItemsCount);

            // For example, a total of 1700, a prize of 1200 and index 2 give coins of 500, a count
            // of 7 and "page_7_1". With no coins left, the page would be "page_7_2".
            var winPageIndex = coinsPrize > 0 ? 1 : 2;

            result.SetValue("WinPage", $"page_{jackpotItemsCount}_{winPageIndex}");

            return result;
        }
    }
}
