/*
 * Runs a pick bonus on a 15-item board: the player starts with 3 picks, each pick reveals a coin,
 * picks or jackpot prize, and picks prizes add further picks. Each server response goes through
 * ConvertResponseToMessage, which builds a round message from GetMainRoundMessage and, once
 * BonusGameState is Play, a reveal of the unpicked items plus the finish popup. The fields
 * _picksLeft, _currentWin, _wonJackpot and _notSelectedItems carry the running state between
 * responses, and CreateRestoreMessages rebuilds them from stored selections. Initialize wires the
 * jackpot board and the queued idle animation of the item nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Minigame.MiniGameProt;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;
using ZALVETIA.Machines.Slot.Events.TopPanelEvents;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Components;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Utils;
using GameMessageResult = MinigameEngine.Infrastructure.Messaging.MessageResult;

namespace ZALVETIA.Machines.Minigame.MiniGame200
{
  public class MiniGame200 : MiniGamePluginV3<BonusLevelResponse<BonusHalloweenResponse>, Slot163Config>
  {
    #region CONSTANTS
    private const string CurrentWinAmount = "currentWinAmount";
    private const string MainJackpotAmount = "mainJackpotAmount";
    private const string SelectedPicks = "selectedPicks";
    private const string PicksLeft = "picksLeft";
    private const string PickMore = "pickMore";
    private const string WinState = "winState";

    /// <summary>
    /// The jackpot shown in the messages is this factor times _betValue, e.g. 100 × 10 = 1000.
    /// </summary>
    private const int JackpotMultiplier = 100;
    private const int ItemsCount = 15;
    #endregion

    private readonly double _betValue;

    /// <summary>
    /// Starting pick count; each response subtracts one and adds any extra picks won, and restore
    /// overwrites it with bonusMaxLevel.
    /// </summary>
    private int _picksLeft = 3;

    private readonly List<int> _selectedItems;
    /// <summary>
    /// Holds the indexes 0–14 not yet picked; the final reveal lists them next to the remaining
    /// prizes.
    /// </summary>
    private List<int> _notSelectedItems;

    private QueuedIdleStateAnimator _idleStateAnimator;
    private double _currentWin;
    private bool _wonJackpot;

    private GameComponent _round;
    private AbstractNode _jpBoard;

    private bool _isRestore;

    public MiniGame200(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
      : base((int) BonusState.NailsBonus, 200, gameService, startParams, game)
    {
      _notSelectedItems = Enumerable.Range(0, ItemsCount).ToList();

      _selectedItems = new List<int>();
      // Total bet across lines, e.g. bet 0.5 on 20 lines gives 10; every prize value is scaled by
      // it.
      _betValue = startParams.Bet.Value * startParams.LinesCount;
    }

    public override void Initialize()
    {
      base.Initialize();

      _round = MiniGameEngine.CurrentRound.Scene;

      _jpBoard = _round.FindById<AbstractNode>("jp_board");

      _jpBoard.PostStateMachineEvent("idle");

      // Idle animations are queued for the nodes item_0 to item_14 and started at once.
      _idleStateAnimator = new QueuedIdleStateAnimator(SlotsGame.FramePulse, CancellationTokenSource.Token, 3000, 4000);

      for (var i = 0; i < ItemsCount; i++)
      {
        var item = new HatIdleStateItem(_round.FindById<AbstractNode>($"item_{i}"));
        _idleStateAnimator.AddItem(item);
      }

      _idleStateAnimator.StartAnimationQueue();

      // _isRestore is set only in CreateRestoreMessages, so the queue is cleared right after
      // starting only when that ran before Initialize.
      if (_isRestore)
      {
        _idleStateAnimator.Clear();
      }
    }

    public override void Start()
    {
      base.Start();

      // The top panel is hidden while the bonus runs and shown again in Stop.
      EventAggregator.SendMessageAsync(new TopPanelVisible(false));
    }

    public override void Stop()
    {
      base.Stop();

      EventAggregator.SendMessageAsync(new TopPanelVisible(true));
    }

    protected virtual RoundMessage GetMainRoundMessage(BonusLevelResponse<BonusHalloweenResponse> response)
    {
      // The pick moves from the unpicked list to the picked list before the prize lookup.
      _selectedItems.Add(response.userSelection);
      _notSelectedItems.Remove(response.userSelection);

      // Single throws unless exactly one prize has the winningSet id.
      var responce = response.bonusPrizeMessages.Single(x => x.id == response.winningSet);

      // Coin prizes use CoinsPrize; picks and jackpot prizes use Multiplier, and both are scaled
      // by _betValue, e.g. a coin prize of 5 at _betValue 10 wins 50.
      var totalWinAmount = responce.type == BonusPrizeType.CoinRef
        ? responce.CoinsPrize
        : responce.Multiplier;

      var winAmount = _betValue * totalWinAmount;

      var picks = responce.type == BonusPrizeType.PicksRef ? responce.PicksNumber : 0;

      // Once a jackpot is hit the flag stays set, so each later message posts the title fade and
      // jackpot board states again.
      _wonJackpot = _wonJackpot || responce.type == BonusPrizeType.JackpotRef;

      _picksLeft--;
      _currentWin += winAmount;

      var roundMessage = new RoundMessage(GameMessageResult.MessageProgressive);
      roundMessage.SetValue(CurrentWinAmount, _currentWin.ToCommaSeparatedStringWithFractional());
      roundMessage.SetValue("selectedIndex", response.userSelection);
      roundMessage.SetValue(SelectedPicks, picks);
      roundMessage.SetValue("selectedValue", FormatWinValue(winAmount));
      roundMessage.SetValue("selectedState", GetItemStateByPrizeType(responce.type));
      // PicksLeft is sent after spending this pick but before adding extras, and PickMore after:
      // with 3 picks and a prize of 2 picks, PicksLeft is 2 and PickMore is 4.
      roundMessage.SetValue(PicksLeft, _picksLeft);

      _picksLeft += picks;
      roundMessage.SetValue(PickMore, _picksLeft);

      if (picks > 0)
      {
        _round.FindById("picks_left_anim").PostStateMachineEvent("active");
      }

      // Items with zero win keep the default board state.
      var selectedBoardState = winAmount > 0
        ? "active"
        : "default";

      roundMessage.SetValue("selectedBoardState", selectedBoardState);

      if (_wonJackpot)
      {
        _round.FindById("title_txt").PostStateMachineEvent("fade");
        _jpBoard.PostStateMachineEvent("active");
      }

      return roundMessage;
    }

    protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse<BonusHalloweenResponse> response, int localSelection)
    {
      // As an iterator, this code and its side effects run only as the engine enumerates, and the
      // idle queue is cleared only after the last message is taken.
      yield return GetMainRoundMessage(response);

      // In the Play state the queue is stopped and cleared, the remaining prizes are revealed, the
      // finish popup is queued on the last round, and the progressive-completed event is sent once
      // that message is taken.
      if (BonusGameState == BonusState.Play)
      {
        StopMessagesQueue(true);

        ClearMessagesQuery();
        yield return GetFinalMessage(response);

        var finishPopup = GetFinishMessage(response);

        yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishPopup);
        SendProgressiveCompletedEvent();
      }

      _idleStateAnimator.Clear();
    }

    protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse<BonusHalloweenResponse> bonusMessage)
    {
      _isRestore = true;

      var initRoundMesage = new RoundMessage(GameMessageResult.StartQueue)
      {
        Result = GameMessageResult.ResponseProcessed
      };

      // Selected indexes and their prize ids arrive as two lists read in parallel by position; a
      // missing key gives an empty list.
      var restoreMessage = bonusMessage.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL") ?? new List<int>();

      var selectedValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS") ?? new List<int>();

      var userSelectedItemsIndexes = new List<int>();
      var winValuesOfSelectedItems = new List<string>();
      var stateOfSelectedItemsByIndexes = new List<string>();

      double totalWin = 0;

      for (int i = 0; i < restoreMessage.Count; i++)
      {
        var selectedIndex = restoreMessage[i];

        // Only the first occurrence of an index counts; a repeat is skipped together with its
        // prize id.
        if (userSelectedItemsIndexes.Contains(selectedIndex))
          continue;

        var roundInfo = bonusMessage.bonusPrizeMessages.Single(x => x.id == selectedValues[i]);

        double winAmount = 0;
        // Coin and picks prizes add their win to the total; a jackpot sets _wonJackpot and shows a
        // win of 0.
        if (roundInfo.type == BonusPrizeType.CoinRef)
        {
          winAmount = roundInfo.CoinsPrize * _betValue;
          totalWin += roundInfo.CoinsPrize * _betValue;
        }
        else if (roundInfo.type == BonusPrizeType.PicksRef)
        {
          winAmount = roundInfo.Multiplier * _betValue;
          totalWin += roundInfo.Multiplier * _betValue;
        }
        else if (roundInfo.type == BonusPrizeType.JackpotRef)
          _wonJackpot = true;

        userSelectedItemsIndexes.Add(selectedIndex);
        winValuesOfSelectedItems.Add(FormatWinValue(winAmount));
        stateOfSelectedItemsByIndexes.Add(GetItemStateByPrizeType(roundInfo.type));
      }

      // Uses the prize list's count to index the selection list, so both lists must have the same
      // length.
      for (int i = 0; i < selectedValues.Count; i++)
      {
        _notSelectedItems.Remove(restoreMessage[i]);
      }

      initRoundMesage.SetValue("selectedStates", stateOfSelectedItemsByIndexes);
      initRoundMesage.SetValue("selectedIndexes", userSelectedItemsIndexes);
      initRoundMesage.SetValue("selectedValues", winValuesOfSelectedItems);

      _picksLeft = bonusMessage.bonusMaxLevel;
      // SetMessageValues writes the old _currentWin, so the amount is written again below once
      // totalWin is stored.
      SetMessageValues(initRoundMesage, _notSelectedItems, _betValue);
      initRoundMesage.SelectionArgs = new SelectionEventArgs(restoreMessage, -1);

      _currentWin = totalWin;

      SetCurrentAmount(initRoundMesage, totalWin);

      RestoreMessages.Add(initRoundMesage);

      var restoreRoundMessage = new RoundMessage(GameMessageResult.StartQueue)
      {
        Result = GameMessageResult.StartBonusFinish
      };

      SetMessageValues(restoreRoundMessage, _notSelectedItems, _betValue);

      // The engine resumes at round 0 with a StartBonusFinish message that carries the restored
      // amounts, without a start animation.
      return new NextRoundMessage(0, restoreRoundMessage)
      {
        PlayStartAnimation = false
      };
    }

    private void SetMessageValues(IRoundMessage message, IEnumerable indexes, double userBet)
    {
      SetCurrentAmount(message, _currentWin);
      SetJackpotAmount(message, JackpotMultiplier * userBet);

      message.SetValue("notSelectedIndexes", indexes);
      message.SetValue(PicksLeft, _picksLeft);

      // Every message built here carries a Picks value of 10, whatever _picksLeft holds.
      message.Picks = 10;
    }

    protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse<BonusHalloweenResponse> bonusMessage)
    {
      // A new game lists all 15 items as unpicked.
      SetMessageValues(initMessage, Enumerable.Range(0, ItemsCount).ToList(), _betValue);
      base.InitializeStartMessage(initMessage, bonusMessage);
    }

    private IMessageCore GetFinalMessage(BonusLevelResponse<BonusHalloweenResponse> response)
    {
      // Each icon id is matched to its prize with First, which throws when no prize has that id;
      // values and states keep icons order and are sent next to _notSelectedItems.
      var selectedValues =
        response.icons.Select(id => GetByIdMessage(id, response.bonusPrizeMessages)).ToList();

      var roundMessage = new RoundMessage(GameMessageResult.CompleteInSelected);
      roundMessage.SetValue("notSelectedIndexes", _notSelectedItems);
      roundMessage.SetValue("notSelectedValues", selectedValues.Select(x => GetWinValueByType(x)));
      // Revealed items use their prize state with a "_dim" suffix, e.g. "multi_dim".
      roundMessage.SetValue("notSelectedStates", selectedValues.Select(x => $"{GetItemStateByPrizeType(x.type)}_dim"));

      return roundMessage;
    }

    protected override IRoundMessage GetFinishMessage(BonusLevelResponse<BonusHalloweenResponse> response, string formula = null)
    {
      var roundMessage = base.GetFinishMessage(response, formula);

      // With a jackpot, TotalWinResult shows the jackpot amount and the rest of response.amount
      // appears separately: an amount of 1250 at _betValue 10 gives 1000 and "+250".
      if (_wonJackpot)
      {
        roundMessage.SetValue(WinState, "jackpot");
        roundMessage.SetValue("TotalWinResult", JackpotMultiplier * _betValue);
        var jackpotWinAmount = response.amount - (JackpotMultiplier * _betValue);
        roundMessage.SetValue("JPWinResult", $"+{jackpotWinAmount.ToCommaSeparatedStringWithFractional()}");
      }
      else
      {
        roundMessage.SetValue(WinState, "default");
        roundMessage.SetValue("TotalWinResult", response.amount);
        roundMessage.SetValue("JPWinResult", string.Empty);
      }

      return roundMessage;
    }

    private void SetJackpotAmount(IRoundMessage message, double amount)
    {
      message.SetValue(MainJackpotAmount, amount.ToCommaSeparatedStringWithFractional());
    }

    private void SetCurrentAmount(IRoundMessage message, double amount)
    {
      message.SetValue(CurrentWinAmount, amount.ToCommaSeparatedStringWithFractional());
    }

    private BonusHalloweenResponse GetByIdMessage(long id, IEnumerable<BonusHalloweenResponse> prizes)
    {
      return prizes.First(x => x.id == id);
    }

    private string FormatWinValue(double win)
    {
      // Truncates the fraction before shortening, so 49.9 is shown from 49.
      return ((long) win).ToShortenedString();
    }

    private string GetItemStateByPrizeType(BonusPrizeType prizeType)
    {
      if (prizeType == BonusPrizeType.CoinRef)
        return "multi";
      if (prizeType == BonusPrizeType.JackpotRef)
        return "jackpot";
      // Any type other than coin or jackpot, including picks, maps to "picks".
      return "picks";
    }

    private string GetWinValueByType(BonusHalloweenResponse responce)
    {
      if (responce.type == BonusPrizeType.CoinRef)
        return FormatWinValue(responce.CoinsPrize * _betValue);
      if (responce.type == BonusPrizeType.PicksRef)
        return FormatWinValue(responce.Multiplier * _betValue);
      // Jackpot and any other type reveal no value.
      return string.Empty;
    }
  }
}
