/*
 * Runs a pick game over five bugs, each with its own ActionActivator that runs its scene actions.
 * A picked bug pauses the round, and each server answer yields a win message for a free-spins
 * prize or an extra-picks prize, chosen by the prize that levelAmount names. Unless the final
 * level is done, a message follows that puts the bug at its finish node. On the final level it
 * stops the timer, clears queued messages and sends a last round carrying response.amount as the
 * free spins won, which Stop reports. Between picks a timer flies a random bug, if it is low
 * enough, from its start node to its finish node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.Minigame.MiniGame177;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot182;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Evtero.Components;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame182
{
    public class MiniGame182 : MiniGamePluginV3<BonusLevelResponse<Slot182BonusPrizeMessage>, Slot182Config>
    {
        #region Consts

        /// <summary>
        /// Size of the bug and activator arrays; bugs are found as bug_0 to bug_4.
        /// </summary>
        private const int BugsMaxCount = 5;
        private const int MainRoundIndex = 1;
        /// <summary>
        /// The string constants below are the keys under which values are set on round messages.
        /// </summary>
        private const string ItemId = "ItemId";
        private const string PositionId = "Position";
        private const string PickLeftId = "PicksLeft";
        private const string PicksTotalId = "PicksTotal";
        private const string PicksNumberId = "PicksNumber";
        private const string FreeSpinsTotalId = "FreeSpinsTotal";
        private const string FreeSpinsNumberId = "FreeSpinsNumber";
        private const BonusPrizeType FreeSpinsPrizeId = BonusPrizeType.BONUS_FREE_SPINS;

        #endregion

        #region Fields

        /// <summary>
        /// Server prizes copied from the start response and looked up by id.
        /// </summary>
        private IList<Slot182BonusPrizeMessage> _bonusPrizes;
        /// <summary>
        /// Built on the final level from the response total; only its freeSpinsNumber is set.
        /// </summary>
        private BonusPrize _prizeWon;
        private ControlNode[] _bugs;
        private GameTimer _animationTimer;
        private ActionActivator[] _actionActivators;
        private readonly Random _random = new Random();

        #endregion

        #region Constructor
        
        public MiniGame182(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int subGameId = 182) 
            : base(MainRoundIndex, subGameId, gameService, startParams, game)
        {
        }
        #endregion

        #region Overrided Methods

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse<Slot182BonusPrizeMessage> response)
        {
            base.InitializeStartMessage(initMessage, response);
            ProcessBonusPrizes(response);
            // response.amount is sent as the free-spins total and bonusMaxLevel as the picks left.
            initMessage.SetValue(FreeSpinsTotalId, (int) response.amount);
            initMessage.SetValue(PickLeftId, response.bonusMaxLevel);
            // One pick is allowed per round message, and each answer then decides what comes next.
            initMessage.Picks = 1;
        }

        /// <summary>
        /// Its answers' amount is the free spins won, as read here, not a win in coins to share.
        /// </summary>
        protected override void UpdateWinInfo(BonusLevelResponse<Slot182BonusPrizeMessage> response)
        {
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse<Slot182BonusPrizeMessage> bonusMessage)
        {
            // Restore only re-sends the start state; earlier picks are not replayed.
            var mainMessage = new RoundMessage(MessageResult.RestoreFromLastMessage);
            InitializeStartMessage(mainMessage, bonusMessage);
            return new NextRoundMessage(MainRoundIndex, mainMessage);
        }

        private void ProcessBonusPrizes(BonusLevelResponse<Slot182BonusPrizeMessage> response)
        {
            if (response.bonusPrizeMessages == null)
            {
                throw new NullReferenceException("Server prize message is null!");
            }

            // Copies the array into a list, so later changes to the response array do not reach
            // _bonusPrizes.
            _bonusPrizes = response.bonusPrizeMessages.ToList();
        }
        
        private Slot182BonusPrizeMessage GetPrize(int id)
        {
            // Single throws when no prize or more than one prize has this id.
            return _bonusPrizes.Single(x => x.id == id);
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            base.OnRoundReady(sender, e);
            // The main round's first readiness comes once its scene is loaded, so bugs and
            // activators can only be looked up from that point.
            if (e.RoundIndex == MainRoundIndex 
                && _bugs == null)
            {
                CreateTimer();
                // One activator per bug, all driven by the scene's frame pulse, so each bug's
                // actions run on their own.
                _actionActivators = new ActionActivator[BugsMaxCount];
                for (var i = 0; i < BugsMaxCount; i++)
                {
                    _actionActivators[i] = new ActionActivator(Scene.GetFramePulse());
                }

                InitializeBugs();
            }
            else if (e.RoundIndex == MainRoundIndex
                && e.RoundContext.Result == MessageResult.RoundFinished)
            {
                // Resumes the current round, which OnUserSelection paused, once a main-round
                // message finishing with RoundFinished is ready.
                MiniGameEngine.CurrentRound.Start();
            }
        }

        private void InitializeBugs()
        {
            _bugs = new ControlNode[BugsMaxCount];
            for (int i = 0; i < BugsMaxCount; i++)
            {
                _bugs[i] = Scene.FindById<ControlNode>($"bug_{i}");
            }
        }

        private void CreateTimer()
        {
            if (_animationTimer == null)
            {
                // Start delay, repeat interval and the flight settings below all come from the
                // custom config.
                _animationTimer = new GameTimer(CustomConfig.AnimationStartInterval, CustomConfig.AnimationInterval, Scene.Game.FramePulse);
                _animationTimer.Elapsed += StartBugFlyAnimation;
            }
        }
        
        private void StartBugFlyAnimation()
        {
            // A random bug flies only if its world Y is at or below the configured top; a bug
            // above it is skipped for this tick.
            var bugId = _random.Next(BugsMaxCount);
            var position = GetBugPosition(bugId);
            if (position.Y <= CustomConfig.BugTopPostion)
            {
                // Stopping first keeps an earlier action on this bug from running on after the new
                // one is set.
                _actionActivators[bugId].Stop();
                // Flies the bug, then proceeds a restore message that places it at its finish
                // node.
                _actionActivators[bugId].Action = new SequenceInterval(GetBugFlyAction(bugId), SetBugToFinish(bugId));
                _actionActivators[bugId].Start();
            }
        }

        private AbstractIntervalAction GetBugFlyAction(int bugId)
        {
            // The state machine is restarted before "up" is posted so the flight animation starts
            // from its first state.
            _bugs[bugId].StateMachine.Restart();
            _bugs[bugId].PostStateMachineEvent("up");
            var startState = Scene.FindById<AbstractNode>($"bug_start_{bugId}");
            var finish = Scene.FindById<AbstractNode>($"bug_finish_{bugId}");
            // Moves the bug from bug_start_{id} to bug_finish_{id} at a constant rate over
            // BugFlyDuration.
            var action = new Evtero.Ext.Actions.Move.MoveFromToObjectAction(_bugs[bugId], startState, finish)
                {
                    TimeFunction = t => t,
                    InterpolateFunction = Vector2D.LinearInterpolationDelegate,
                    DurationInMilliseconds = CustomConfig.BugFlyDuration
                };
            return action;
        }

        private AbstractIntervalAction SetBugToFinish(int bugId)
        {
            // Wrapped as an interval action so the restore message is proceeded only after the
            // flight in the sequence ends.
            return new FuncIntervalAction(() => MiniGameEngine.ProceedMessage(GetBugRestoreMessage(bugId)));
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // Pauses before the base handler sends the pick, so the round waits for the answer;
            // OnRoundReady resumes it.
            MiniGameEngine.CurrentRound.Pause();
            base.OnUserSelection(sender, e);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse<Slot182BonusPrizeMessage> response, int selectionId)
        {
            // Stops any timer flight on the picked bug before its win state is posted through the
            // same activator.
            _actionActivators[selectionId].Stop();
            yield return GetWinMessage(response, selectionId);
            if (BonusGameState == BonusState.FINAL_LEVEL_COMPLETED)
            {
                _animationTimer?.Stop();
                // Stops and clears the queue before ToLastMessage so no bug messages left from
                // earlier picks follow the final one.
                StopMessagesQueue(true);
                ClearMessagesQuery();
                yield return new RoundMessage(MessageResult.ToLastMessage);
                // The final total response.amount, not the last prize, becomes the won spin count.
                _prizeWon = new BonusPrize(new BonusFreeSpinsPrizeMessage {freeSpinsNumber = (int) response.amount});
                yield return GetLastRoundMessage();
            }
            else
            {
                // Puts the picked bug back at its finish node for the next pick.
                yield return GetBugRestoreMessage(selectionId);
            }
        }

        private IMessageCore GetWinMessage(BonusLevelResponse<Slot182BonusPrizeMessage> response, int selectionId)
        {
            var resultMesage = new RoundMessage(MessageResult.CustomEvent);
            resultMesage.SetValue(ItemId, selectionId);

            // levelAmount is read as the picked prize id.
            var prize = GetPrize((int) response.levelAmount);
            var state = "";
            
            // A free-spins prize gives result Second and state fs_win; any other type is treated
            // as extra picks, with result Custom and state pick_win.
            if (prize.type == BonusPrizeType.BONUS_FREE_SPINS)
            {
                resultMesage.Result = MessageResult.Second;
                resultMesage.SetValue(FreeSpinsNumberId, prize.freeSpinsNumber);
                resultMesage.SetValue(FreeSpinsTotalId, (int) response.amount);
                resultMesage.SetValue(PickLeftId, response.bonusMaxLevel);
                state = "fs_win";
            }
            else
            {
                resultMesage.Result = MessageResult.Custom;
                resultMesage.SetValue(PicksNumberId, prize.picksNumber);
                resultMesage.SetValue(PicksTotalId, response.bonusMaxLevel);
                // With bonusMaxLevel 4 this sends PicksTotal 4 and PicksLeft 3.
                resultMesage.SetValue(PickLeftId, response.bonusMaxLevel - 1);
                state = "pick_win";
            }

            // The chosen state is captured and posted on the bug through its activator.
            _actionActivators[selectionId].Action = new FuncIntervalAction(() => _bugs[selectionId].PostStateMachineEvent(state));
            _actionActivators[selectionId].Start();
            
            return resultMesage;
        }

        private Vector2D GetBugPosition(int index)
        {
            // World position, the same space as the BugTopPostion check.
            return _bugs[index].TransformModel.WorldTransform.Position;
        }

        private IMessageCore GetBugRestoreMessage(int selectionId)
        {
            var finishState = Scene.FindById<AbstractNode>($"bug_finish_{selectionId}");
            // Reads the finish node's local position, which is sent as the position where the bug
            // is placed.
            var position = finishState.TransformModel.Position;
            var resultMesage = new RoundMessage(MessageResult.RoundFinished);
            resultMesage.SetValue(ItemId, selectionId);
            resultMesage.SetValue(PositionId, position);
            return resultMesage;
        }

        private IMessageCore GetLastRoundMessage()
        {
            // IsShare is false on this last message.
            var resultMesage = new RoundMessage(MessageResult.Finished) {IsShare = false};
            resultMesage.SetValue(FreeSpinsNumberId, _prizeWon.freeSpinsNumber);
            return new NextRoundMessage(MiniGameEngine.LastRoundIndex, resultMesage);
        }


        /// <summary>
        /// Stops the timer and every bug activator, then reports the won spins only when the final
        /// level was reached.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            _animationTimer?.Stop();
            if (_actionActivators != null) 
                for (int i = 0; i < BugsMaxCount; i++)
                {
                    _actionActivators[i]?.Stop();
                }
            if (_prizeWon != null)
            {
                EventAggregator.SendMessage(new FreeSpinWin(_prizeWon.freeSpinsNumber));
            }
        }

        /// <summary>
        /// Unsubscribes the bug flight handler so timer ticks no longer reach this instance.
        /// </summary>
        public override void Dispose()
        {
            _animationTimer?.Stop();
            if (_animationTimer != null)
            {
                _animationTimer.Elapsed -= StartBugFlyAnimation;
            }
            
            base.Dispose();
        }
        #endregion
    }
}
