using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Actions;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using ZALVETIA.Machines.Slot.SlotCommon.Slot106;
using GameMessageResult = MinigameEngine.Infrastructure.Messaging.MessageResult;

namespace ZALVETIA.Machines.Minigame.MiniGame196
{
  /// <summary>
  /// The rest of machine 196's bonus, beside MiniGame196.cs: the bonus it starts on (the start request's bonus
  /// id), its wheel (the first bonus: the answer's prizes on the wheel "wheel", spun by the player and stopped on the
  /// server's selection; an answer that names the second bonus, its bonusLevel 13, starts it, else the finished wheel
  /// shows its coins' or, with a jackpot, its jackpot's popup) and its 24 picks (the second bonus: each pick shows its
  /// prize; once the server finishes it its popup shows the total win). The wheel's node and timings are invented.
  /// </summary>
  public partial class MiniGame196
  {
    private const int WheelStopDuration = 1000;

    /// <summary>The bonus the game was started on (the start request's bonus id).</summary>
    private int BonusId => ProgressBonusId;

    private Task<MiniGame196BonusLevelResponse> GetStartBonusAsync(int bonusId)
    {
      return StartRequestAsync(bonusId);
    }

    private WheelBonus CreateFirstBonus()
    {
      return new WheelBonus(this);
    }

    private PicksBonus CreateSecondBonus()
    {
      return new PicksBonus(this);
    }

    private static IRoundMessage GetBonusFinishMessage(MiniGame196BonusLevelResponse response)
    {
      var message = new RoundMessage(GameMessageResult.Finish) { TotalWin = (long)response.totalWin };
      message.SetValue("totalWin", response.totalWin);
      return message;
    }

    private static INextRoundMessage GetBonusRestoreMessage(int roundIndex, MiniGame196BonusLevelResponse response)
    {
      return new NextRoundMessage(roundIndex, new RoundMessage(GameMessageResult.Restore) { IsRestore = true, TotalWin = response.amount });
    }

    /// <summary>The first bonus: a wheel of the answer's prizes.</summary>
    private class WheelBonus : ISeparatedMiniGame<MiniGame196BonusLevelResponse>
    {
      private readonly MiniGame196 _game;
      private RobinHoodWheelController _wheel;
      private int _sectorsCount;

      public WheelBonus(MiniGame196 game)
      {
        _game = game;
      }

      public bool IsIdleAnimationSupported => false;

      public void InitializeStartMessage(IRoundMessage initMessage, MiniGame196BonusLevelResponse response)
      {
        _sectorsCount = response.icons.Count;
        initMessage.TotalWin = response.amount;
        initMessage.Picks = 1;
        initMessage.SetValue("WheelSectorsValues", response.icons);
      }

      public INextRoundMessage CreateRestoreMessages(MiniGame196BonusLevelResponse restore)
      {
        _sectorsCount = restore.icons.Count;
        return GetBonusRestoreMessage(FirstBonusRoundIndex, restore);
      }

      public IEnumerable<IMessageCore> ConvertResponseToMessage(MiniGame196BonusLevelResponse response, int localSelection)
      {
        var message = new RoundMessage(GameMessageResult.DoBonus) { TotalWin = response.amount, SelectedValue = (long)response.levelAmount };
        message.DynamicActions.Add("StartWheel", new FuncIntervalAction(() => StartWheel(response), true));
        // The controller counts the sectors the other way round.
        message.DynamicActions.Add("StopWheel", new FuncIntervalAction(() => _wheel.Stop((_sectorsCount - response.userSelection) % _sectorsCount, WheelStopDuration, out _), true));
        yield return message;
      }

      public IRoundMessage GetFinishMessage(MiniGame196BonusLevelResponse response, string formula = null)
      {
        return GetBonusFinishMessage(response);
      }

      private void StartWheel(MiniGame196BonusLevelResponse response)
      {
        _wheel?.Dispose();
        _wheel = new RobinHoodWheelController(_game.MiniGameEngine.CurrentRound.Scene.FindById("wheel"), _sectorsCount);
        _wheel.WheelStopped += () => OnWheelStopped(response);
        _wheel.Start(0, 1f);
      }

      private void OnWheelStopped(MiniGame196BonusLevelResponse response)
      {
        _wheel.Dispose();
        if (response.bonusLevel == SecondBonusId)
        {
          _game.OnStartSecondBonus();
          return;
        }
        if (response.IsLast())
        {
          _game.OnBonusEnded();
          var popup = response.jackpot > 0 ? FirstBonusJackpotFinishPopupIndex : FirstBonusCoinsFinishPopupIndex;
          _game.MiniGameEngine.ProceedMessage(new NextRoundMessage(popup, GetFinishMessage(response)));
        }
      }
    }

    /// <summary>The second bonus: 24 items to pick.</summary>
    private class PicksBonus : ISeparatedMiniGame<MiniGame196BonusLevelResponse>
    {
      private readonly MiniGame196 _game;

      public PicksBonus(MiniGame196 game)
      {
        _game = game;
      }

      public bool IsIdleAnimationSupported => true;

      public void InitializeStartMessage(IRoundMessage initMessage, MiniGame196BonusLevelResponse response)
      {
        initMessage.TotalWin = response.amount;
        initMessage.Picks = response.bonusMaxLevel;
      }

      public INextRoundMessage CreateRestoreMessages(MiniGame196BonusLevelResponse restore)
      {
        return GetBonusRestoreMessage(SecondBonusRoundIndex, restore);
      }

      public IEnumerable<IMessageCore> ConvertResponseToMessage(MiniGame196BonusLevelResponse response, int localSelection)
      {
        _game._notSelectedItems.Remove(localSelection);
        yield return new RoundMessage(response.levelAmount > 0 ? GameMessageResult.Win : GameMessageResult.Lose)
        {
          TotalWin = response.amount,
          SelectedValue = (long)response.levelAmount,
          SelectionArgs = new SelectionEventArgs(localSelection)
        };
        if (response.IsLast())
        {
          _game.OnBonusEnded();
          yield return new NextRoundMessage(SecondBonusFinishPopupIndex, GetFinishMessage(response));
        }
      }

      public IRoundMessage GetFinishMessage(MiniGame196BonusLevelResponse response, string formula = null)
      {
        return GetBonusFinishMessage(response);
      }
    }
  }
}
