/*
 * A pick-style bonus minigame that turns server bonus responses into round messages for the
 * minigame engine. Before the base start request, it fetches state to read the jackpot
 * progressive's coin pool and total-bet multiplier, which GetJackpot combines with the average
 * bet. Each pick records its winning set and removes the chosen item from _notSelectedItems, and
 * restoring a session rebuilds the same state from the saved lists. When the bonus ends it emits a
 * reveal message for the board and then a finish message that splits the total win into jackpot
 * and other coins. The top panel is hidden from Start until Stop.
 */
using ZALVETIA.Machines.Slot.Events.TopPanelEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Shared;
using static ZALVETIA.Machines.Shared.Utils;
using ZALVETIA.Machines.Slot;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Utils;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame184
{
   public class MiniGame184 : MiniGamePluginWithIdleTimer<BonusLevelResponse<Slot184BonusPrizeMessage>>
   {
      /// <summary>
      /// Passed to the base constructor as the item count, together with the round value 1 and the
      /// minigame id.
      /// </summary>
      private const int ItemsCount = 15;

      private const string WinCoinsKey = "winCoins";
      private const string WinTypeKey = "winType";
      private const string ItemIdKey = "itemId";
      private const string PicksKey = "picks";
      private const string JackpotKey = "jackpot";

      private const string LoopState = "loop";
      private const string AppearState = "appear";
      private const string WinJackpotState = "win_jp";

      private const int EmptyDelay = 1;
      private const int JackpotAnimationDelay = 2000;
      private const int PrepareJackpotDelay = 1000;

      private const int JackpotProgressiveId = 20;

      /// <summary>
      /// The integer values are sent to the display under WinTypeKey, and GetWinType maps each
      /// BonusPrizeType to one of them.
      /// </summary>
      public enum WinTypes
      {
         ADDITIONAL_PICKS = 3,
         AVG_BET_MULTIPLIER = 5,
         JACKPOT = 6
      }

      /// <summary>
      /// These are set only when the state fetch in StartRequestAsync returns a response. Otherwise
      /// both stay 0, so GetJackpot falls back to zero.
      /// </summary>
      private double multiplierPrize;
      private double coinsPrizePool;

      /// <summary>
      /// Holds winning-set ids in pick order, restored ones first. GetFinishMessage scans this list
      /// for jackpot prizes.
      /// </summary>
      private readonly List<int> winningSets = new List<int>();

      public MiniGame184(IGameService gameService, MinigameStartParams startParams, int miniGameId, SlotsGame game) : base(1, miniGameId, gameService, startParams, ItemsCount, game)
      {

      }

      public override void Start()
      {
         base.Start();
         // The message is sent without being awaited, so Start returns before the panel change is
         // delivered.
         EventAggregator.SendMessageAsync(new TopPanelVisible(false));
      }

      public override void Stop()
      {
         base.Stop();
         EventAggregator.SendMessageAsync(new TopPanelVisible(true));
      }

      protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage)
      {
         var strMsg = new RoundMessage() {Result = MessageResult.BestChoice};

         // The two lists are read in parallel by index, so userSelections must have at least as
         // many entries as restoreItems.
         var userSelections = bonusMessage.GetAdditionalValueList<int>(ADDITIONAL_PARAM_USER_CHOISE_IN_NEW_LEWEL);
         var restoreItems = bonusMessage.GetAdditionalValueList<int>(ADDITIONAL_PARAM_RESTORE_ICONS);
         if(restoreItems != null && userSelections != null)
         {
            for(int i = 0; i < restoreItems.Count; i++)
            {
               winningSets.Add(restoreItems[i]);
               _notSelectedItems.Remove(userSelections[i]);
            }

            var winTypes = new List<int>();
            var winCoins = new List<string>();
            // Each restored id must match a prize message, because First throws when no match
            // exists.
            foreach(var message in restoreItems.Select(id => bonusMessage.bonusPrizeMessages.First(x => x.id == id)))
            {
               winCoins.Add(FormatWinValue(message.multiplier*bonusMessage.averageBet));
               winTypes.Add(GetWinType(message.type));
            }

            strMsg.SetValue(ItemIdKey, userSelections);
            strMsg.SetValue(WinTypeKey, winTypes);
            strMsg.SetValue(WinCoinsKey, winCoins);

            strMsg.SelectionArgs = new SelectionEventArgs(userSelections, NO_SELECTION);
            strMsg.Picks = _notSelectedItems.Count;
            
            RestoreMessages.Add(strMsg);
         }

         // The start message is built on every restore, even when there were no earlier picks to
         // replay.
         var msg = new RoundMessage() {Result = MessageResult.BonusMessage};
         msg.Picks = _notSelectedItems.Count;
         msg.SetValue(JackpotKey, GetJackpot(bonusMessage));
         msg.SetValue(PicksKey, bonusMessage.bonusMaxLevel);
         // The start animation is turned off because the session is resuming rather than starting
         // fresh.
         return new NextRoundMessage(1, msg) {PlayStartAnimation = false};
      }

      protected override async Task<BonusLevelResponse<Slot184BonusPrizeMessage>> StartRequestAsync(int bonusId)
      {
         var response = await GetStateAsync();
         if(response != null)
         {
            // The values are read before the base request runs, so they are already set when later
            // messages call GetJackpot.
            var jackpot = response.lastSpinResult.progressiveStates.FirstOrDefault(x => x.id == JackpotProgressiveId);
            var multiplier = jackpot.checkpoints.First(y => y.winType == "COLLECT_TOTAL_BET_MULTIPLIER_PRIZE");
            coinsPrizePool = jackpot.coinsPrizePool;
            multiplierPrize = multiplier.ValueAsDouble();
         }

         return await base.StartRequestAsync(bonusId);
      }

      protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage, int localSelection)
      {
         // The prize for this pick is the message whose id equals winningSet. For example, a
         // multiplier of 5 with an average bet of 2 gives 10, which is formatted in shortened
         // form.
         var winMessage = bonusMessage.bonusPrizeMessages.First(x => x.id == bonusMessage.winningSet);
         var winCoins = FormatWinValue(winMessage.multiplier*bonusMessage.averageBet);
         var winType = GetWinType(winMessage.type);

         winningSets.Add(bonusMessage.winningSet);
         _notSelectedItems.Remove(bonusMessage.userSelection);

         var msg = new RoundMessage() {Result = MessageResult.SelectObject};
         msg.SetValue(ItemIdKey, bonusMessage.userSelection);
         msg.SetValue(WinTypeKey, winType);
         msg.SetValue(WinCoinsKey, winCoins);
         msg.SetValue(PicksKey, bonusMessage.bonusMaxLevel);

         // A jackpot pick sends "win" and "appear" with delays of 1 and 2000. Any other pick sends
         // "loop" twice with delays of 1000 and 1.
         var isJackpot = winType == (int)WinTypes.JACKPOT;
         msg.SetValue("jackpotEvent1", isJackpot ? "win" : LoopState);
         msg.SetValue("jackpotEvent2", isJackpot ? AppearState : LoopState);
         msg.SetValue("prepareDelay", isJackpot ? EmptyDelay : PrepareJackpotDelay);
         msg.SetValue("jackpotDelay", isJackpot ? JackpotAnimationDelay : EmptyDelay);

         msg.SelectionArgs = GetSelectionArgs(bonusMessage.userSelection);
         msg.Picks = _notSelectedItems.Count;
         yield return msg;

         // This is an iterator, so the end check runs only when the consumer asks for the item
         // after the pick message. The queue is stopped and cleared before the final messages are
         // yielded.
         if(BonusGameState == BonusState.End)
         {
            StopMessagesQueue(true);
            ClearMessagesQuery();
            yield return GetFinalMessage(bonusMessage);
            var finishMessage = GetFinishMessage(bonusMessage);
            yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
            // Runs only if enumeration continues past the finish message.
            SendProgressiveCompletedEvent();
         }
      }

      protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage)
      {
         initMessage.Picks = _notSelectedItems.Count;
         initMessage.SetValue(JackpotKey, GetJackpot(bonusMessage));
         initMessage.SetValue(PicksKey, bonusMessage.bonusMaxLevel);
         base.InitializeStartMessage(initMessage, bonusMessage);
      }

      protected override IRoundMessage GetFinishMessage(BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage, string formula = null)
      {
         var message = base.GetFinishMessage(bonusMessage, formula);

         // Adds the full current GetJackpot value once for each recorded set that is a jackpot
         // prize. With a multiplierPrize of 100, an average bet of 2 and a pool of 500, the
         // jackpot is 700. If totalWin is 900, the popup state is "win_jp", totalWin becomes 700
         // and winCoins becomes 200.
         var jackpotWin = winningSets
               .Where(id => bonusMessage.bonusPrizeMessages.Count(x => x.id == id && x.type == BonusPrizeType.Jackpot) != 0)
               .Sum(x => GetJackpot(bonusMessage));

         message.SetValue("popupState", jackpotWin > 0 ? WinJackpotState : "win");
         message.SetValue("totalWin", jackpotWin > 0 ? jackpotWin : bonusMessage.totalWin);
         message.SetValue(WinCoinsKey, jackpotWin > 0 ? bonusMessage.totalWin - jackpotWin : bonusMessage.totalWin);

         return message;
      }

      protected override string[] IdleAnimationsIds()
      {
         return new[] {"jump"};
      }

      /// <summary>
      /// Used for every coin string in this class, so all coin amounts share one display format.
      /// </summary>
      private string FormatWinValue(double win)
      {
         return win.ToShortenedString();
      }

      private double GetJackpot(BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage)
      {
         return multiplierPrize*bonusMessage.averageBet + coinsPrizePool;
      }

      private IMessageCore GetFinalMessage(BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage)
      {
         var msg = new RoundMessage() {Result = MessageResult.BonusResult};

         var winTypes = new List<int>();
         var winCoins = new List<string>();
         // Each id in bonusMessage.icons must match a prize message, and winTypes and winCoins
         // follow the order of icons.
         foreach(var message in bonusMessage.icons.Select(id => bonusMessage.bonusPrizeMessages.First(x => x.id == id)))
         {
            winCoins.Add(FormatWinValue(message.multiplier*bonusMessage.averageBet));
            winTypes.Add(GetWinType(message.type));
         }

         // Carries the items that were never picked, since _notSelectedItems has lost every
         // selection made so far.
         msg.SetValue(ItemIdKey, _notSelectedItems);
         msg.SetValue(WinTypeKey, winTypes);
         msg.SetValue(WinCoinsKey, winCoins);

         return msg;
      }

      private int GetWinType(BonusPrizeType type)
      {
         switch(type)
         {
            case BonusPrizeType.Points:
               return (int)WinTypes.ADDITIONAL_PICKS;
            case BonusPrizeType.Multiplier:
               return (int)WinTypes.AVG_BET_MULTIPLIER;
            case BonusPrizeType.Jackpot:
               return (int)WinTypes.JACKPOT;
            default:
               // Any other prize type throws, which stops building the restore, pick or final
               // message that called this.
               throw new ArgumentException();
         }
      }
   }
}
