/*
 * Runs a ladder-style bonus minigame that turns server bonus responses into queued round messages,
 * each carrying timed scene actions. Startup sends a one-time start message, and restoring a
 * session replays the start, a lose round and one climb round per level already reached. Each live
 * response gives a button-state round, a climb round per level gained and a win round, plus a
 * final lose round and a finish message once the bonus enters its wait state. Two sparkle
 * components are cached at initialization and moved between jackpot items by later actions. The
 * `_bonusStarted` flag ensures the start message is built only once.
 */
using Evtero.Utils;
namespace ZALVETIA.Machines.Minigame
{
    using System;
    using System.Collections.Generic;
    using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
    using ZALVETIA.Machines.Slot.Events;
    using global::MinigameEngine.Core.Messaging;
    using global::MinigameEngine.Infrastructure.Messaging;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Components;
    using Evtero.Ext;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common;
    using Slots.Common.API.Model.Machine;
    using Slots.Common.Machines;
    using Slots.Common.Plugin;
    using static ZALVETIA.Machines.Slot.Events.SlotEvents;

    /// <summary>
    /// The jackpot ladder has indexes from 0 upward; from `MinTopJackpotIndex` (4) on, levels also
    /// have a "_top" item, which gets the big sparkles. Lower levels get only the small sparkles.
    /// </summary>
    public class MiniGame150 : MiniGamePluginV3.MiniGamePluginV3
    {
        #region Constants

        /// <summary>
        /// Up + value id template for increase win action.
        /// </summary>
        private const string UpTemplateStateId = "up{0}";

        /// <summary>
        /// Up + value id template for increase win and next collect actions. 
        /// </summary>
        private const string UpAndCollectTemplateStateId = "up{0}collect";

        /// <summary>
        /// Win round state id.
        /// </summary>
        private const string WinState = "win";

        /// <summary>
        /// Lose round state id.
        /// </summary>
        private const string LoseState = "lose";

        /// <summary>
        /// Win round button state key.
        /// </summary>
        private const string WinButtonStateKey = "WinButtonState";

        /// <summary>
        /// Lose round button state key.
        /// </summary>
        private const string LoseButtonStateKey = "LoseButtonState";

        /// <summary>
        /// Actual level index key.
        /// </summary>
        private const string ActualLevelIndexKey = "ActualLevelIndex";

        /// <summary>
        /// SparclesMove action key.
        /// </summary>
        private const string AnimVideoActionKey = "AnimVideoAction";

        /// <summary>
        /// Win type key for game finish.
        /// </summary>
        private const string WinTypeKey = "WinType";

        /// <summary>
        /// SparclesShow action key.
        /// </summary>
        private const string SparclesShowActionKey = "SparclesShowAction";

        /// <summary>
        /// Start game action key.
        /// </summary>
        private const string StartGameActionKey = "StartGameAction";

        /// <summary>
        /// Bonus game sounds action key.
        /// </summary>
        private const string SountActionKey = "SoundAction";

        /// <summary>
        /// Small sparckles object id.
        /// </summary>
        private const string SmallSparclesId = "sparkles_14";

        /// <summary>
        /// Small sparckles holder object id.
        /// </summary>
        private const string SmallSparclesHolderId = "sparkles_14_holder";

        /// <summary>
        /// Big sparckles object id.
        /// </summary>
        private const string BigSparclesId = "sparkles_59";

        /// <summary>
        /// Big sparckles holder object id.
        /// </summary>
        private const string BigSparclesHolderId = "sparkles_59_holder";

        /// <summary>
        /// Jackpot item id template.
        /// </summary>
        private const string JackpotItemTemplateId = "jackpot_{0}";

        /// <summary>
        /// Top jackpot item id template.
        /// </summary>
        private const string TopJackpotItemTemplateId = "jackpot_{0}_top";

        /// <summary>
        /// Minimal top jackpot index.
        /// </summary>
        private const int MinTopJackpotIndex = 4;

        /// <summary>
        /// Top jackpot items count.
        /// </summary>
        private const int TopJackpotItemsCount = 5;

        /// <summary>
        /// Collect sound delay in ms.
        /// </summary>
        private const int CollectSountDelay = 300;

        #endregion

        #region Fields

        /// <summary>
        /// Small sparckles game component.
        /// </summary>
        private GameComponent _smallSparcles;

        /// <summary>
        /// Big sparckles game component.
        /// </summary>
        private GameComponent _bigSparcles;

        /// <summary>
        /// Bonus game started flag field.
        /// </summary>
        private bool _bonusStarted;

        #endregion

        /// <summary>
        /// The default id of 150 is forwarded to the base together with the other arguments
        /// unchanged.
        /// </summary>
        public MiniGame150(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int miniGameId = 150)
            : base(1, miniGameId, gameService, startParams, game)
        {
        }

        /// <summary>
        /// Left empty, so no loading screen is built for this minigame.
        /// </summary>
        public override void CreateLoadingScreen()
        {
        }

        protected override KeyValuePair<string, ContentSystem.ContentNode>? CreateIPadFooterBorder(ContentSystem.IContentProvider contentProvider)
        {
            // Returning null means no iPad footer border content node is created.
            return null;
        }

        public override void Start()
        {
            // Base start runs first; a zero `Win` message and a popup-open notice follow it.
            base.Start();
            this.EventAggregator.SendMessage(new Win(0, 0));
            this.EventAggregator.SendMessage<PopupIsOpened>();
        }

        public override void Stop()
        {
            // The popup-closed notice goes out while the base is still running, before `base.Stop`
            // tears it down.
            this.EventAggregator.SendMessage<PopupIsClosed>();
            base.Stop();
        }

        public override void Initialize()
        {
            // Only positioning is done here; start messages come later from `OnRoundReady` or the
            // restore path.
            this.SetBonusPosition();
        }

        /// <summary>
        /// Set bonus position under base game window.
        /// </summary>
        private void SetBonusPosition()
        {
            // `slot_0` is looked up in the scene's parent, so the base game window must be a
            // sibling tree of this scene.
            var baseGame = this.Scene.GetParent().FindById("slot_0");
            // The bonus root is taken as the great-grandparent of `stars_anim`, so this depends on
            // that fixed nesting depth.
            var jackpotGame = this.Scene.FindById("stars_anim").GetParent().GetParent().GetParent();
            // The root's local position is set to the base game's world position, and its scale is
            // then copied from `SlotRootObject`, so the bonus overlays the base window at the same
            // size.
            jackpotGame.GetTransformModel().Position = new Vector2D(baseGame.GetTransformModel().WorldTransform.Position.X, baseGame.GetTransformModel().WorldTransform.Position.Y);
            var worldScale = this.Scene.GetParent().FindById("SlotRootObject").GetTransformModel().Scale;
            jackpotGame.GetTransformModel().Scale = new Vector2D(worldScale.X, worldScale.Y);
            _smallSparcles = jackpotGame.FindById(SmallSparclesId);
            // Zeroing the local position makes the sparkles sit at the origin of whichever holder
            // they are later reparented into.
            _smallSparcles.GetTransformModel().Position = Vector2D.Zero;
            _bigSparcles = jackpotGame.FindById(BigSparclesId);
            _bigSparcles.GetTransformModel().Position = Vector2D.Zero;
        }

        protected override void OnRoundReady(object sender, global::MinigameEngine.Infrastructure.Messaging.RoundReadyEventArgs e)
        {
            base.OnRoundReady(sender, e);
            // The start message is sent only for round index 1 and only if neither this path nor
            // the restore path has already built it.
            if (!_bonusStarted && e.RoundIndex == 1)
            {
                this.SendStartGameMessage();
            }
        }

        /// <summary>
        /// Send start game message with all event.
        /// </summary>
        private void SendStartGameMessage()
        {
            // This is a second guard, so a repeated call is ignored even when reached without the
            // check in `OnRoundReady`.
            if (_bonusStarted)
            {
                return;
            }

            this.MiniGameEngine.ProceedMessage(this.GetStartMessage(), false);
        }

        private IRoundMessage GetStartMessage()
        {
            // The flag is set when the message is built, not when its action runs. Building it on
            // the restore path therefore also suppresses the later automatic start.
            _bonusStarted = true;
            // The constructor's `Information` result is overridden by the initializer to
            // `MissDream`.
            var startMessage = new RoundMessage(MessageResult.Information) { Result = MessageResult.MissDream };
            // The action posts `BonusStartedEvent` when the engine plays this message.
            startMessage.DynamicActions.Add(StartGameActionKey, new FuncIntervalAction(() =>
            {
                EventAggregator.SendMessage(new BonusStartedEvent());
            }, true));
            return startMessage;
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);
            var values = new List<object>();
            // `jackpotValues` holds the progressive pool amounts, indexed from the first jackpot
            // level.
            var jackpotValues = bonusMessage.GetAdditionalValueList<double>("PROGRESSIVE_PRIZE_POOL");
            var jackpotId = bonusMessage.jackpot;
            // Icon 0 is skipped, so `values` has `icons.Count - 1` entries. For example, with 10
            // icons and `jackpot` 5, i runs from 1 to 9 and i from 5 to 9 adds `jackpotValues[0]`
            // to `jackpotValues[4]`. `jackpotValues` must have at least `icons.Count - jackpot`
            // entries.
            for (int i = 1; i < bonusMessage.icons.Count; i++)
            {
                var additionalJackpotAmount = 0d;
                if (i >= jackpotId)
                {
                    additionalJackpotAmount = jackpotValues[i - jackpotId];
                }

                // The base prize is the icon multiplier times the total bet. The pool amount is
                // cast to long, which drops any fractional part before the two are added.
                var winAmount = bonusMessage.icons[i] * bonusMessage.totalbet + (long)additionalJackpotAmount;
                values.Add(winAmount.ToCommaSeparatedString());
            }

            initMessage.AllValues = values;
            // `OtherValues` holds the last five formatted amounts, the top jackpot items.
            // `GetRange` throws if fewer than five values exist, which means `icons` needs at
            // least six entries.
            initMessage.OtherValues = values.GetRange(values.Count - TopJackpotItemsCount, TopJackpotItemsCount);
        }

        /// <summary>
        /// Create restore messages.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var startMessage = new RoundMessage(MessageResult.Information);
            // Only the start message passed to the returned `NextRoundMessage` gets the jackpot
            // values. The restore queue begins with a separate start message.
            this.InitializeStartMessage(startMessage, bonusMessage);
            // The order is start, then lose, then one climb round per completed level (0 up to
            // `bonusLevel - 1`). This replays the sparkle path to the restored position. A
            // `bonusLevel` of 0 adds no climb rounds.
            this.RestoreMessages.Add(this.GetStartMessage());
            this.RestoreMessages.Add(new RoundMessage(MessageResult.Information) { Result = MessageResult.Lose });

            var expectedLevel = (int)bonusMessage.bonusLevel;
            for (var i = 0; i < expectedLevel; i++)
            {
                this.RestoreMessages.Add(this.GetAddRoundMessage(i));
            }

            return new NextRoundMessage(1, startMessage)
            {
                PlayStartAnimation = true
            };
        }

        /// <summary>
        /// Because this is an iterator, each step runs only when the engine enumerates that far.
        /// This includes the `BonusGameState` check, which therefore sees the state after earlier
        /// messages were taken.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            yield return this.GetCustomRoundMessage(response);
            var expectedLevel = (int)response.bonusLevel;
            var levelAmount = (int)response.levelAmount;
            if (levelAmount != 0)
            {
                // The level gained is subtracted from the new level to find where the climb began.
                // For example, with `bonusLevel` 6 and `levelAmount` 2, `startLevel` is 4 and
                // rounds for levels 4 and 5 are yielded. A negative amount is treated the same way
                // through `Math.Abs`.
                var startLevel = expectedLevel - Math.Abs(levelAmount);
                for (var i = startLevel; i < expectedLevel; i++)
                {
                    yield return this.GetAddRoundMessage(i);
                }

                yield return this.GetWinRoundMessage(startLevel);
            }

            // In the wait state, the pending queue is stopped and cleared before the closing
            // messages are yielded, so no earlier queued rounds play after them.
            if (this.BonusGameState == BonusState.Wait)
            {
                this.StopMessagesQueue(true);
                this.ClearMessagesQuery();

                // The final round marks `bonusLevel - 1`, the last level reached, with the
                // show-sparkles action.
                yield return this.GetFinalRoundMessage(response, expectedLevel - 1);
                // The finish message is placed at the engine's last round index. Its `WinType` is
                // "win" only when `IsTopJackpotWin` holds.
                var finishMessage = this.GetFinishMessage(response, BonusHelper.GetFinishFormula(response.totalWin, response.totalbet * this.InitialLines));
                finishMessage.SetValue(WinTypeKey, IsTopJackpotWin(expectedLevel) ? WinState : LoseState);
                yield return new NextRoundMessage(this.MiniGameEngine.LastRoundIndex, finishMessage);
            }
        }

        /// <summary>
        /// Get custom round message.
        /// </summary>
        /// <param name="response">
        /// Spin game response.
        /// </param>
        /// <returns>
        /// The <see cref="IMessageCore"/>.
        /// </returns>
        private RoundMessage GetCustomRoundMessage(BonusLevelResponse response)
        {
            var roundMessage = new RoundMessage(MessageResult.Custom);
            // The selected button shows the level change from this response. The other button
            // shows `values[0]`, and both are mapped to state ids by `GetButtonStateId`.
            roundMessage.SetValue(WinButtonStateKey, this.GetButtonStateId(response, true));
            roundMessage.SetValue(LoseButtonStateKey, this.GetButtonStateId(response, false));
            roundMessage.SetValue("SelectedId", response.userSelection);
            // Only ids 0 and 1 are handled. Any non-zero selection makes `OtherId` 0.
            roundMessage.SetValue("OtherId", response.userSelection == 0 ? 1 : 0);

            // Add sound action.
            roundMessage.DynamicActions.Add(SountActionKey, this.GetSoundAction(response));
            return roundMessage;
        }

        /// <summary>
        /// A positive level change only triggers the matching "up" animation. Zero or a negative
        /// change plays the "up" animation for the absolute value (none for zero), waits
        /// `CollectSountDelay` (300 ms), then turns on the `collect` component.
        /// </summary>
        private AbstractAction GetSoundAction(BonusLevelResponse response)
        {
            var level = (int)response.levelAmount;
            if (level > 0)
            {
                return this.GetWinSountAction(level);
            }

            // The cast holds because `GetWinSountAction` returns only interval actions, either
            // `EmptyIntervalAction` or `FuncIntervalAction`.
            return new SequenceInterval(
                (AbstractIntervalAction)this.GetWinSountAction(-level),
                new EmptyIntervalAction(CollectSountDelay),
                new FuncIntervalAction(() => 
                {
                    this.MiniGameEngine.CurrentRound.Scene.FindById("collect").PostStateMachineEvent("on");
                }, true));
        }

        private AbstractAction GetWinSountAction(int id)
        {
            // A zero id has no "up0" component to trigger, so a zero-length empty action keeps the
            // sequence valid.
            if (id == 0)
            {
                return new EmptyIntervalAction(0);
            }

            return new FuncIntervalAction(() => 
            {
                var gameComponent = this.MiniGameEngine.CurrentRound.Scene.FindById(string.Format(UpTemplateStateId, id));
                // Posting "off" before "on" restarts the animation even if the component is
                // already on.
                gameComponent.PostStateMachineEvent("off");
                gameComponent.PostStateMachineEvent("on");
            }, true);
        }

        /// <summary>
        /// Get add jackpot round message.
        /// </summary>
        /// <param name="currentLevel">
        /// Current bonus game level.
        /// </param>
        /// <returns>
        /// The <see cref="IMessageCore"/>.
        /// </returns>
        private IRoundMessage GetAddRoundMessage(int currentLevel)
        {
            // Levels 0 to 3 get `NeedStart`, and levels 4 and above, the top jackpot range, get
            // `WaitingStart`.
            var message = new RoundMessage(MessageResult.Information);
            if (currentLevel >= MinTopJackpotIndex)
            {
                message.Result = MessageResult.WaitingStart;
            }
            else
            {
                message.Result = MessageResult.NeedStart;
            }

            message.SetValue(ActualLevelIndexKey, currentLevel);
            message.DynamicActions.Add(AnimVideoActionKey, this.GetSparclesMoveAction(currentLevel));
            return message;
        }

        /// <summary>
        /// Get lose round message.
        /// </summary>
        /// <param name="response">
        /// Bonus game response.
        /// </param>
        /// <param name="currentLevel">
        /// Current bonus game level.
        /// </param>
        /// <returns>
        /// The <see cref="IMessageCore"/>.
        /// </returns>
        private IRoundMessage GetLoseRoundMessage(BonusLevelResponse response, int currentLevel)
        {
            // The total win is truncated to int for the round message. `NeedFinish` marks this as
            // the closing round.
            var message = this.GetRoundMessage((int)response.totalWin, 0, 0, response.userSelection);
            message.Result = MessageResult.NeedFinish;
            message.DynamicActions.Add(SparclesShowActionKey, this.GetSparclesShowAction(currentLevel));
            return message;
        }

        /// <summary>
        /// Get top jackpot win message.
        /// </summary>
        /// <param name="startLevel">
        /// Start bonus game level.
        /// </param>
        /// <returns>
        /// The <see cref="IMessageCore"/>.
        /// </returns>
        private IRoundMessage GetWinRoundMessage(int startLevel)
        {
            // Only a bare `Win` result is produced; `startLevel` does not affect the message.
            return new RoundMessage(MessageResult.Win);
        }

        private AbstractAction GetSparclesMoveAction(int currentLevel)
        {
            return new FuncIntervalAction(() =>
            {
                // Both sparkles are reset to "default" before moving, so an animation from the
                // previous level does not carry over.
                this._smallSparcles.PostStateMachineEvent("default");
                this._bigSparcles.PostStateMachineEvent("default");
                var currentRound = this.MiniGameEngine.CurrentRound.Scene;
                // `jackpot_{level}` must exist in the current round scene. Only the holders and
                // the top item are null-checked.
                var jackpotItem = currentRound.FindById(string.Format(JackpotItemTemplateId, currentLevel));
                var smallSparcklesHolder = jackpotItem.FindById(SmallSparclesHolderId);
                if (smallSparcklesHolder != null)
                {
                    // Each sparkle is detached from its current parent and attached to the new
                    // holder. With its local position already zeroed, it then appears at the new
                    // holder.
                    this._smallSparcles.GetParent().RemoveChild(this._smallSparcles);
                    smallSparcklesHolder.AddChild(this._smallSparcles);
                    this._smallSparcles.PostStateMachineEvent("anim");
                }

                // A `jackpot_{level}_top` item exists only for top levels, so below level 4 the
                // big sparkles usually stay where they were.
                var topJackpotItem = currentRound.FindById(string.Format(TopJackpotItemTemplateId, currentLevel));
                if (topJackpotItem != null)
                {
                    var bigSparcklesHolder = topJackpotItem.FindById(BigSparclesHolderId);
                    if (bigSparcklesHolder != null)
                    {
                        this._bigSparcles.GetParent().RemoveChild(this._bigSparcles);
                        bigSparcklesHolder.AddChild(this._bigSparcles);
                        this._bigSparcles.PostStateMachineEvent("anim");
                    }
                }

                this.ResetPreviosJackpotItem(currentRound, currentLevel);
            }, true);
        }

        /// <summary>
        /// Reset previos jackpot item.
        /// </summary>
        /// <param name="round">
        /// Current bonus game round.
        /// </param>
        /// <param name="currentLevel">
        /// Current bonus game level.
        /// </param>
        private void ResetPreviosJackpotItem(GameComponent round, int currentLevel)
        {
            // Level 0 has no previous item to reset.
            if (currentLevel == 0)
            {
                return;
            }

            var previosLevel = currentLevel - 1;
            var jackpotItem = round.FindById(string.Format(JackpotItemTemplateId, previosLevel));
            // The previous jackpot item must exist. It is dimmed, and its top version, if any,
            // returns to "default".
            jackpotItem.PostStateMachineEvent("dimmed");
            var topJackpotItem = round.FindById(string.Format(TopJackpotItemTemplateId, previosLevel));
            if (topJackpotItem == null)
            {
                return;
            }

            topJackpotItem.PostStateMachineEvent("default");
        }

        /// <summary>
        /// Get sparkles show action.
        /// </summary>
        /// <param name="currentLevel">
        /// Current bonus game level.
        /// </param>
        /// <returns>
        /// The <see cref="AbstractAction"/>.
        /// </returns>
        private AbstractAction GetSparclesShowAction(int currentLevel)
        {
            return new FuncIntervalAction(() =>
            {
                // Unlike the move action, this one does not reparent. It makes visible and
                // animates the holder at the current level, assuming the sparkles were moved there
                // by earlier climb rounds.
                this._smallSparcles.PostStateMachineEvent("default");
                this._bigSparcles.PostStateMachineEvent("default");
                var currentRound = this.MiniGameEngine.CurrentRound.Scene;
                // Below index 4 only the small sparkles are shown; at 4 and above only the big
                // ones are.
                if (currentLevel < MinTopJackpotIndex)
                {
                    var jackpotItem = currentRound.FindById(string.Format(JackpotItemTemplateId, currentLevel));
                    var smallSparcklesHolder = jackpotItem.FindById(SmallSparclesHolderId);

                    if (smallSparcklesHolder != null)
                    {
                        smallSparcklesHolder.Active = true;
                        smallSparcklesHolder.Visible = true;
                        this._smallSparcles.PostStateMachineEvent("anim");
                    }
                }
                else
                {
                    var topJackpotItem = currentRound.FindById(string.Format(TopJackpotItemTemplateId, currentLevel));
                    if (topJackpotItem != null)
                    {
                        var bigSparcklesHolder = topJackpotItem.FindById(BigSparclesHolderId);
                        if (bigSparcklesHolder != null)
                        {
                            bigSparcklesHolder.Active = true;
                            bigSparcklesHolder.Visible = true;
                            this._bigSparcles.PostStateMachineEvent("anim");
                        }
                    }
                }
            }, true);
        }

        private IMessageCore GetFinalRoundMessage(BonusLevelResponse response, int expectedLevel)
        {
            // The final round is a lose round for the given level, which brings in the sparkle
            // show action.
            return this.GetLoseRoundMessage(response, expectedLevel);
        }

        /// <summary>
        /// Is top jackpot win flag.
        /// </summary>
        /// <param name="expectedLevel">
        /// Expected level.
        /// </param>
        /// <returns>
        /// True if top jackpot was won, otherwise false.
        /// </returns>
        private bool IsTopJackpotWin(int expectedLevel)
        {
            // The comparison is strict: `bonusLevel` 5 (final level index 4) counts as a top win,
            // while `bonusLevel` 4 does not.
            return expectedLevel > MinTopJackpotIndex;
        }

        /// <summary>
        /// Get button state id.
        /// </summary>
        /// <param name="response">
        /// Last response.
        /// </param>
        /// <param name="isSelectedButton">
        /// Selected button flag
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string GetButtonStateId(BonusLevelResponse response, bool isSelectedButton)
        {
            // For example, a value of 3 gives "up3", 0 gives "up0collect" and -2 gives
            // "up2collect". A negative or zero value always selects the collect variant, with the
            // sign removed.
            var value = isSelectedButton ? (int)response.levelAmount : response.values[0];

            if (value == 0)
            {
                return string.Format(UpAndCollectTemplateStateId, value);
            }

            // Only positive values reach this branch, since zero returned above.
            if (value >= 0)
            {
                return string.Format(UpTemplateStateId, value);
            }

            return string.Format(UpAndCollectTemplateStateId, -value);
        }
    }
}
