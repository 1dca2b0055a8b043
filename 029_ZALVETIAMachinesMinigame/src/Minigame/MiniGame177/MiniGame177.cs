/*
 * Runs a pick game over 20 items whose prizes are free-spins awards held in _bonusPrizes, a list
 * rebuilt from each start or restore response. InitializeStartMessage sends the prize indexes,
 * spin counts and multipliers. ConvertResponseToMessage then turns each server answer into a fly
 * message and a win message. A zero levelAmount refreshes the spin counts, and a nonzero
 * levelAmount names the prize id, whose Progress is raised and which gets a particle flown to its
 * slot. On the final level it also stops prizes at Progress 2, reveals every unpicked item and
 * records _prizeWon, which Stop reports as a FreeSpinWin. A repeating timer, created on the first
 * round-ready, triggers an idle animation on a random item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame177
{
    public class MiniGame177 : MiniGamePluginV3<Slot177BonusResponse>
    {
        #region Consts

        /// <summary>
        /// Number of pick items, also the range for the random idle item; items are found as item_0
        /// to item_19.
        /// </summary>
        private const int PicksCount = 20;
        /// <summary>
        /// Period handed to the repeating idle timer.
        /// </summary>
        private const int IdleAnimationInterval = 3000;
        /// <summary>
        /// Flight time of the prize particle, set as DurationInMilliseconds, so 500 ms.
        /// </summary>
        private const int FlyPrizeParticleDuration = 500;

        #endregion

        #region Fields

        /// <summary>
        /// Built by ProcessBonusPrizes in server order; every GetPrize call needs it filled first,
        /// so InitializeStartMessage must run before any answer is converted.
        /// </summary>
        private IList<BonusPrize> _bonusPrizes;
        /// <summary>
        /// Zero-based positions 0 to Count-1 (three prizes give [0, 1, 2]), sent as PrizeIndexes
        /// with start, fly and refresh messages.
        /// </summary>
        private IList<int> _prizeIndexes;
        /// <summary>
        /// Set only when the final level completes; Stop sends a FreeSpinWin only while it is
        /// non-null.
        /// </summary>
        private BonusPrize _prizeWon;
        private GameTimer _idleTimer;
        private readonly Random _random = new Random();

        #endregion

        #region Constructor
        
        /// <summary>
        /// The first base argument, 1, is the same value MiniGame182 passes as its main round
        /// index.
        /// </summary>
        public MiniGame177(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int subGameId = 177) 
            : base(1, subGameId, gameService, startParams, game)
        {
        }
        #endregion

        #region Overrided Methods

        protected override void InitializeStartMessage(IRoundMessage initMessage, Slot177BonusResponse response)
        {
            base.InitializeStartMessage(initMessage, response);
            // Rebuilding here also resets every Progress to zero, which the restore path relies on
            // before it replays earlier picks.
            ProcessBonusPrizes(response);
            
            // These two lists follow _bonusPrizes order, so position i in each matches
            // PrizeIndexes entry i.
            var freeSpinsNumbers = _bonusPrizes.Select(x => x.freeSpinsNumber).ToList();
            var freeSpinsMultipliers = _bonusPrizes.Select(x => x.freeSpinsMultiplier).ToList();
            
            initMessage.SetValue("PrizeIndexes", _prizeIndexes);
            initMessage.SetValue("PrizeValues", freeSpinsNumbers);
            initMessage.SetValue("PrizeMultipliers", freeSpinsMultipliers);
            initMessage.Picks = PicksCount;
        }

        private void ProcessBonusPrizes(Slot177BonusResponse response)
        {
            // A fresh list on each call drops any earlier BonusPrize objects and their Progress.
            _bonusPrizes = new List<BonusPrize>();
            foreach (var prize in response.bonusFreeSpinsPrizeMessages)
            {
                _bonusPrizes.Add(new BonusPrize(prize));
            }
            
            _prizeIndexes = Enumerable.Range(0, _bonusPrizes.Count).ToList();
        }
        
        /// <summary>
        /// Only freeSpinsNumber is refreshed, and multipliers keep their start values; each id in
        /// the answer must match exactly one known prize.
        /// </summary>
        private void UpdateBonusPrizes(Slot177BonusResponse response)
        {
            foreach (var messagePrize in response.bonusFreeSpinsPrizeMessages)
            {
                var prize = GetPrize(messagePrize.id);
                prize.freeSpinsNumber = messagePrize.freeSpinsNumber;
            }
        }
        
        private BonusPrize GetPrize(int id)
        {
            // Single throws when no prize or more than one prize has this id.
            return _bonusPrizes.Single(x => x.id == id);
        }
        
        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            base.OnRoundReady(sender, e);
            // Guarded so later round-ready events neither create a second timer nor add
            // ShowIdleAnimation twice.
            if (_idleTimer == null)
            {
                _idleTimer = new GameTimer(IdleAnimationInterval, MiniGameEngine.CurrentRound.Scene.Game.FramePulse, GameTimer.TimerMode.Repeat);
                _idleTimer.Elapsed += ShowIdleAnimation;
            }
        }

        /// <summary>
        /// Builds the same start message, switches it to RestoreFromLastMessage, then queues one
        /// restore message per earlier pick, read by index from two parallel lists.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(Slot177BonusResponse bonusMessage)
        {
            var mainMessage = new RoundMessage(MessageResult.CustomEvent);
            InitializeStartMessage(mainMessage, bonusMessage);
            mainMessage.Result = MessageResult.RestoreFromLastMessage;
            var userChoises = bonusMessage.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            var userPickedPrizes = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            if (userChoises != null)
            {
                for (var i = 0; i < userChoises.Count; i++)
                {
                    var restoreMessage = new RoundMessage(MessageResult.CustomEvent)
                    {
                        SelectionArgs = GetSelectionArgs(userChoises[i]),
                        SelectedValue = userChoises[i],
                    };

                    // A zero in the picked-prize list means the pick at this position won nothing,
                    // so the message carries no prize values.
                    if (userPickedPrizes[i] == 0)
                    {
                        restoreMessage.Result = MessageResult.CustomEvent;
                    }
                    else
                    {
                        var prize = GetPrize(userPickedPrizes[i]);
                        restoreMessage.SetValue("ItemValue", prize.freeSpinsNumber);
                        restoreMessage.SetValue("ItemMultiplier", prize.freeSpinsMultiplier);
                        restoreMessage.SetValue("PrizeId", prize.Index);
                        // Pre-increment on a Progress just reset by InitializeStartMessage: the
                        // first replayed hit of a prize sends 1 and the second sends 2, as in live
                        // play.
                        restoreMessage.SetValue("PrizeValue", ++prize.Progress);
                        restoreMessage.Result = MessageResult.CustomRestore;
                    }
                    RestoreMessages.Add(restoreMessage);
                }
            }
        
            return new NextRoundMessage(1, mainMessage);
        }
        
        /// <summary>
        /// Being an iterator, the steps below run only as messages are pulled, so _prizeWon is set
        /// just before the last round message is produced.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(Slot177BonusResponse response, int localSelection)
        {
            yield return GetFlyMessage(response);
            yield return GetWinMessage(response, localSelection);
            if (BonusGameState == BonusState.FINAL_LEVEL_COMPLETED)
            {
                yield return GetActiveAnimationsStopMessage();
                // icons is indexed by item position; positions in userChoices were already opened,
                // so only the others get a finish message.
                for (var i = 0; i < response.icons.Count; i++)
                {
                    if (response.userChoices.Contains(i))
                    {
                        continue;
                    }
                    yield return GetFinishMessage(response, i);
                }
                yield return new RoundMessage(MessageResult.CustomEvent) {Result = MessageResult.ToLastMessage};
                // The final answer's levelAmount is read as the won prize id; GetLastRoundMessage
                // on the next line needs this set.
                _prizeWon = GetPrize((int) response.levelAmount);
                yield return GetLastRoundMessage(response);
            }
        }
        
        private IMessageCore GetActiveAnimationsStopMessage()
        {
            var resultMesage = new RoundMessage(MessageResult.ClearLastMessages);
            // Picks out prizes whose Progress is exactly 2 and sends their zero-based indexes.
            var prizeIndexes = _bonusPrizes.Where(x => x.Progress == 2).Select(x => x.Index).ToList();
            
            resultMesage.SetValue("PrizeIndexes", prizeIndexes);
            return resultMesage;
        }
        
        private IMessageCore GetFlyMessage(BonusLevelResponse response)
        {
            var resultMesage = new RoundMessage(MessageResult.CustomEvent)
            {
                SelectedValue = response.userSelection, 
            };
            var amount = (int) response.levelAmount;
            // Amount 0 gives CustomProceedSelection and any prize id gives CustomIdle, so the fly
            // step behaves differently for empty picks.
            resultMesage.Result = amount == 0 ? MessageResult.CustomProceedSelection : MessageResult.CustomIdle;
            resultMesage.SetValue("PrizeIndexes", _prizeIndexes);
            return resultMesage;
        }
        
        private IMessageCore GetWinMessage(Slot177BonusResponse response, int localSelection)
        {
            var resultMesage = new RoundMessage(MessageResult.CustomEvent)
            {
                SelectedValue = response.userSelection, 
            };
            resultMesage.SetValue("DefaultPosition", new Vector2D(-2000f, -2000f));

            var amount = (int) response.levelAmount;
            // A zero levelAmount names no prize; the answer's prize list instead refreshes the
            // spin counts shown.
            if (amount == 0)
            {
                UpdateBonusPrizes(response);
                var freeSpinsNumbers = _bonusPrizes.Select(x => x.freeSpinsNumber).ToList();
            
                resultMesage.SetValue("PrizeIndexes", _prizeIndexes);
                resultMesage.SetValue("PrizeValues", freeSpinsNumbers);
                resultMesage.Result = MessageResult.Custom;
            }
            else
            {
                // The amount is a prize id: amount 3 finds id 3, Index 2, so the particle flies to
                // fs_land_2.
                var prize = GetPrize(amount);
                resultMesage.DynamicActions.Add("FlyPrizeParticle", FlyPrizeParticleAction(localSelection, prize.Index));
            
                resultMesage.SetValue("ItemValue", prize.freeSpinsNumber);
                resultMesage.SetValue("ItemMultiplier", prize.freeSpinsMultiplier);
                resultMesage.SetValue("PrizeId", prize.Index);
                // Raises this prize's count before sending it, so a second hit of the same prize
                // reports 2.
                resultMesage.SetValue("PrizeValue", ++prize.Progress);
            
                resultMesage.Result = MessageResult.Second;
            }
            
            return resultMesage;
        }

        /// <summary>
        /// Moves the shared part_free_spins node from the picked item_{selection} to
        /// fs_land_{freeSpinsId} at a constant rate (identity time function, linear interpolation)
        /// over FlyPrizeParticleDuration.
        /// </summary>
        private AbstractIntervalAction FlyPrizeParticleAction(int selection, int freeSpinsId)
        {
            var start = Scene.FindById<Evtero.Scene.V3.AbstractNode>($"item_{selection}");
            var finish = Scene.FindById<Evtero.Scene.V3.AbstractNode>($"fs_land_{freeSpinsId}");
            var mainParticle = Scene.FindById<Evtero.Scene.V3.AbstractNode>("part_free_spins");
            
            var action = new Evtero.Ext.Actions.Move.MoveFromToObjectAction(mainParticle, start, finish)
            {
                TimeFunction = t => t,
                InterpolateFunction = (a, b, t) => a + (b - a) * t,
                DurationInMilliseconds = FlyPrizeParticleDuration,
            };
            return action;
        }         
 
        private void ShowIdleAnimation()
        {
            // Timer ticks that arrive after disposal return without touching the scene.
            if (IsDisposed) return;
            // Next(20) yields 0 to 19, matching the item node names.
            var randomPickId = _random.Next(PicksCount);
            var idle = Scene
                .FindById($"item_{randomPickId}")
                .FindById("idle_anim");
            idle.PostStateMachineEvent("idle");
        }

        /// <summary>
        /// Icon 0 at this position leaves a plain RoundFinished message with no values, and any
        /// other icon becomes Finished with that prize's spin count and multiplier.
        /// </summary>
        private IRoundMessage GetFinishMessage(BonusLevelResponse response, int itemId)
        {
            var resultMesage = new RoundMessage(MessageResult.RoundFinished) {SelectedValue = itemId};
            var prizeId = response.icons[itemId];
            if (prizeId != 0)
            {
                var prize = GetPrize((int) prizeId);
                resultMesage.Result = MessageResult.Finished;
                resultMesage.SetValue("ItemValue", prize.freeSpinsNumber);
                resultMesage.SetValue("ItemMultiplier", prize.freeSpinsMultiplier);
            }
            return resultMesage;
        }
        
        /// <summary>
        /// Reuses the finish message for item 0, adds the won prize's totals and routes it to the
        /// engine's last round.
        /// </summary>
        private IMessageCore GetLastRoundMessage(Slot177BonusResponse response)
        {
            var resultMesage = GetFinishMessage(response, 0);
            resultMesage.SetValue("FreeSpinsNumber", _prizeWon.freeSpinsNumber);
            resultMesage.SetValue("FreeSpinsMultiplier", _prizeWon.freeSpinsMultiplier);
            return new NextRoundMessage(MiniGameEngine.LastRoundIndex, resultMesage);
        }
        
        /// <summary>
        /// Stops the idle timer and reports the won spin count only when a final level was reached.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            _idleTimer?.Stop();
            if (_prizeWon != null)
            {
                EventAggregator.SendMessage(new FreeSpinWin(_prizeWon.freeSpinsNumber));
            }
        }

        /// <summary>
        /// Unsubscribes the idle handler so the timer no longer calls into this disposed instance.
        /// </summary>
        public override void Dispose()
        {
            _idleTimer?.Stop();
            if (_idleTimer != null)
            {
                _idleTimer.Elapsed -= ShowIdleAnimation;
            }

            base.Dispose();
        }
        
        #endregion
    }
}
