/*
 * Hosts two separate bonuses in one plugin, a wheel bonus when BonusId is 0 and a second bonus
 * with id 13, and forwards message building to whichever ISeparatedMiniGame is current.
 * InitializeStartMessage and CreateRestoreMessages recreate _currentBonus, so one of them has to
 * run before ConvertResponseToMessage, GetFinishMessage or RunIdleAnimation, which dereference it.
 * OnStartSecondBonus switches from the wheel to the second bonus at runtime, and OnBonusEnded
 * shuts down the timer and message queue.
 */
using System;
using System.Collections.Generic;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Slot.SlotCommon.Slot196;
using GameMessageResult = MinigameEngine.Infrastructure.Messaging.MessageResult;

namespace ZALVETIA.Machines.Minigame.MiniGame196
{
  public partial class MiniGame196 : MiniGamePluginWithIdleTimer<MiniGame196BonusLevelResponse, Slot196Config>
  {
    private ISeparatedMiniGame<MiniGame196BonusLevelResponse> _currentBonus;

    #region Number of bonus

    private const int FirstBonusId = 0;
    private const int SecondBonusId = 13;

    #endregion

    #region Round type id

    private const int FirstBonusRoundIndex = 0;
    private const int SecondBonusRoundIndex = 1;

    #endregion

    #region Finish type id

    private const int FirstBonusCoinsFinishPopupIndex = 2;
    private const int FirstBonusJackpotFinishPopupIndex = 3;
    private const int SecondBonusFinishPopupIndex = 4;

    #endregion

    /// <summary>
    /// Item count of the second bonus, passed to the base constructor.
    /// </summary>
    private const int SecondBonusItemsCount = 24;

    private double Bet { get; }

    /// <summary>
    /// Drives every choice between the two bonuses: which one is created and which round index the
    /// game starts at.
    /// </summary>
    private bool IsWheelBonus => BonusId == FirstBonusId;

    /// <summary>
    /// Both intervals come from the wheel settings, whichever bonus is running.
    /// </summary>
    protected override int IdleAnimationMinInterval => CustomConfig.Wheels.IdleAnimationMinInterval;
    protected override int IdleAnimationMaxInterval => CustomConfig.Wheels.IdleAnimationMaxInterval;

    public MiniGame196(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int miniGameId = 196)
      : base((int) BonusState.StageWheel, miniGameId, gameService, startParams, SecondBonusItemsCount, game)
    {
      Bet = startParams.Bet.Value;
    }

    private ISeparatedMiniGame<MiniGame196BonusLevelResponse> CreateBonus()
    {
      // The cast gives the conditional operator a common type for its two branches.
      return IsWheelBonus
        ? CreateFirstBonus()
        : (ISeparatedMiniGame<MiniGame196BonusLevelResponse>) CreateSecondBonus();
    }

    #region Create and Destruct

    protected override void CreateCore(MiniGame196BonusLevelResponse startGameMessage, MiniGameConfiguration gameConfig, int initialRoundId = 0)
    {
      // The passed initialRoundId is replaced: the wheel starts at round 0, the second bonus at
      // round 1.
      base.CreateCore(startGameMessage, gameConfig, IsWheelBonus ? FirstBonusRoundIndex : SecondBonusRoundIndex);
    }

    /// <summary>
    /// Requests start data for bonus 13, replaces _currentBonus with a new second bonus, lets it
    /// fill a fresh StartQueue message, then moves the engine to round 1 with that message.
    /// </summary>
    private async void OnStartSecondBonus()
    {
      var initMesage = new RoundMessage(GameMessageResult.StartQueue);
      var bonusMessage = await GetStartBonusAsync(SecondBonusId);

      _currentBonus = CreateSecondBonus();
      _currentBonus.InitializeStartMessage(initMesage, bonusMessage);

      var nextRound = new NextRoundMessage(SecondBonusRoundIndex, initMesage);
      MiniGameEngine.ProceedMessage(nextRound, false);
    }

    private void OnBonusEnded()
    {
      // Timer and queue are stopped and the queue cleared before the progressive-completed event
      // is sent.
      StopTimer();
      StopMessagesQueue(force: true);
      ClearMessagesQuery();

      SendProgressiveCompletedEvent();
    }

    #endregion

    protected override void RunIdleAnimation()
    {
      // Idle animation runs only when the current bonus reports support for it.
      if (_currentBonus.IsIdleAnimationSupported)
      {
        base.RunIdleAnimation();
      }
    }

    protected override void InitializeStartMessage(IRoundMessage initMessage, MiniGame196BonusLevelResponse response)
    {
      _currentBonus = CreateBonus();
      _currentBonus.InitializeStartMessage(initMessage, response);
    }

    protected override INextRoundMessage CreateRestoreMessages(MiniGame196BonusLevelResponse restore)
    {
      _currentBonus = CreateBonus();
      return _currentBonus.CreateRestoreMessages(restore);
    }

    protected override IEnumerable<IMessageCore> ConvertResponseToMessage(MiniGame196BonusLevelResponse response, int localSelection)
    {
      return _currentBonus.ConvertResponseToMessage(response, localSelection);
    }

    protected override IRoundMessage GetFinishMessage(MiniGame196BonusLevelResponse response, string formula = null)
    {
      return _currentBonus.GetFinishMessage(response, formula);
    }
  }
}
