/*
 * A pick bonus that turns each server response into a series of round messages for the engine.
 * InitializeStartMessage fills the start screen and sets the local pick counter. OnUserSelection
 * hides the start hint on the first tap and ignores taps on indexes already opened.
 * ConvertResponseToMessage records the pick and yields a reveal message and a result message; once
 * BonusGameState is End, it also yields dim messages for unchosen icons, a Finish message and the
 * last round. CreateRestoreMessages rebuilds the same state from stored choices, and
 * _userSelection is shared by all of these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame68 : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Remaining picks shown to the player; it is set from bonusMaxLevel at start and again
        /// after every response.
        /// </summary>
        private int _picks;

        /// <summary>
        /// Indexes already opened, added by ConvertResponseToMessage and by restore; it is read to
        /// drop repeat taps and to skip icons that are already revealed when the game ends.
        /// </summary>
        private readonly List<int> _userSelection = new List<int>();

        /// <summary>
        /// Stays true until the first selection or a restore, so the hide action for the start hint
        /// is sent at most once.
        /// </summary>
        private bool _needToShowStartHint;

        public MiniGame68(IGameService gameService, MinigameStartParams startParams, Slots.Common.SlotsGame game) :
            base(1, 68, gameService, startParams, game)
        {
            _needToShowStartHint = true;
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            initMessage.SetValue("Multiplier", bonusMessage.multiplayer);
            initMessage.SetValue("UserPicks", bonusMessage.bonusMaxLevel);
            // Picks is a fixed 24 whatever the response holds, while the server's allowed count
            // goes under UserPicks.
            initMessage.Picks = 24;
            initMessage.TotalWin = (int)bonusMessage.amount;
            // Restore calls this method too, so the counter is resynced on both paths.
            _picks = bonusMessage.bonusMaxLevel;
            base.InitializeStartMessage(initMessage, bonusMessage);
        }

        private void InitRoundMessage(RoundMessage message, BonusLevelResponse response)
        {
            message.SelectedValue = response.userSelection;
            // levelAmount works as a code: -2 is a multiplier item, -1 is an extra-picks item, and
            // any other value is a coin amount, so 150 selects coins; the int cast drops any
            // fraction.
            switch ((int)response.levelAmount)
            {
                case -2:
                    message.SetValue("ElementName", "multiplier");
                    message.SetValue("PartName", "part_sants");
                    break;
                case -1:
                    message.SetValue("ElementName", "picks");
                    message.SetValue("PartName", "part_elf");
                    break;
                default:
                    message.SetValue("ElementName", "coins");
                    message.SetValue("PartName", "part_coins");
                    break;
            }
            message.Result = MessageResult.Choise;
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // The first tap sends a one-off ActionGame message with StateName hide before the pick
            // itself is handled.
            if (_needToShowStartHint)
            {
                _needToShowStartHint = false;
                var roundMessage = new RoundMessage(MessageResult.CustomAction);
                roundMessage.SetValue("StateName", "hide");
                roundMessage.Result = MessageResult.ActionGame;
                MiniGameEngine.ProceedMessage(roundMessage, false);                
            }

            // A repeat tap on an opened index returns early, so base never handles it a second
            // time.
            if (_userSelection.Exists(index => index == e.Index))
            {                
                return;
            }
            base.OnUserSelection(sender, e);
        }

        private void CreateFinishMessage(RoundMessage finishAnimMsg, BonusLevelResponse response, int itemId)
        {
            // itemId is a position in zIcons, and value uses the same codes as levelAmount: -2 and
            // -1 show no number and get their own dim state, and other values show the number with
            // up_3_dim.
            Icon  i = response.zIcons[itemId];
            switch (i.value)
            {
                case -2:                    
                    finishAnimMsg.SetValue("ItemValue", "");
                    finishAnimMsg.SetValue("DimStateName", "up_1_dim");
                    break;
                case -1:
                    finishAnimMsg.SetValue("ItemValue", "");
                    finishAnimMsg.SetValue("DimStateName", "up_2_dim");
                    break;
                default:
                    finishAnimMsg.SetValue("ItemValue", i.value);
                    finishAnimMsg.SetValue("DimStateName", "up_3_dim");                    
                    break;
            }
            finishAnimMsg.SelectedValue = itemId;
            finishAnimMsg.Result = MessageResult.Result;
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            // Only adds when missing, because restore may already have recorded the index.
            if (!_userSelection.Exists(index => index == localSelection))
                _userSelection.Add(localSelection);


            // As an iterator, none of this, including the _userSelection update, runs until the
            // caller enumerates the result.
            var animMessage = new RoundMessage(MessageResult.CustomAction);
            InitRoundMessage(animMessage, response);
            yield return animMessage;

            var finishAnimMsg = new RoundMessage(MessageResult.CustomAction);
            // The decrement only shapes the displayed value: with _picks at 5 the message shows 4,
            // and _picks is then replaced by bonusMaxLevel below.
            finishAnimMsg.SetValue("UserPicks", --_picks);

            // At the end, TotalWin excludes the multiplier: amount 600 with multiplayer 3 gives
            // 200; otherwise the raw amount is shown.
            finishAnimMsg.TotalWin = BonusGameState == BonusState.End ? 
                (int) (response.amount / response.multiplayer) : 
                (int) response.amount;

            finishAnimMsg.SelectedValue = response.userSelection;
            finishAnimMsg.SetValue("DefaultPosition", new Evtero.Vector2D(-2000, -2000));
            // The result type follows the same code, so a levelAmount of 50 yields a FreeSpin
            // result with ItemValue 50.
            switch ((int)response.levelAmount)
            {
                case -2:
                    finishAnimMsg.SetValue("Multiplier", response.multiplayer);
                    finishAnimMsg.Result = MessageResult.MultiplierLevel;
                    break;
                case -1:
                    finishAnimMsg.SetValue("UserPicksNew", response.bonusMaxLevel);
                    finishAnimMsg.Result = MessageResult.PicksLevel;
                    _picks = response.bonusMaxLevel;
                    break;
                default:
                    finishAnimMsg.SetValue("ItemValue", response.levelAmount);
                    finishAnimMsg.Result = MessageResult.FreeSpin;
                    break;
            }
            // Applied for every case, so the server's count always wins over the local decrement.
            _picks = response.bonusMaxLevel;
            yield return finishAnimMsg;

            if (BonusGameState == BonusState.End)
            {
                // Select with an index yields the positions 0 to Count-1 of zIcons.
                foreach (var itemId in response.zIcons.Select((x, i) => i))
                {
                    if (_userSelection.Exists(index => index == itemId))
                    {
                        // выбранные иконки записаны
                        continue;
                    }

                    var zFinishAnimMsg = new RoundMessage(MessageResult.CustomAction);
                    CreateFinishMessage(zFinishAnimMsg, response, itemId);
                    yield return zFinishAnimMsg;
                }

                // закончить бонус
                yield return new RoundMessage(MessageResult.CustomAction) { Result = MessageResult.Finish };
              
                // The formula is built from totalWin, totalbet and the multiplier, and the finish
                // is sent as the engine's last round.
                var finishMessage = base.GetFinishMessage(response,
                        BonusHelper.GetFinishFormula(response.totalWin, response.totalbet, response.multiplayer));

                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
            }
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // A resumed game gets the hide action queued below, so the first tap must not send it
            // again.
            _needToShowStartHint = false;
            var startMessage = new RoundMessage(MessageResult.CustomAction);
            InitializeStartMessage(startMessage, bonusMessage);

            var actionMessages = new RoundMessage(MessageResult.CustomAction);
            actionMessages.SetValue("StateName", "hide");
            actionMessages.Result = MessageResult.ActionGame;
            RestoreMessages.Add(actionMessages);

            // The two lists are read in parallel: restoreIcons[i] is the value of the icon at
            // restoreQueue[i], so restoreIcons must be at least as long.
            var restoreQueue = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var restoreIcons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");

            for (var i = 0; i < restoreQueue.Count; ++i)
            {
                var msg = new RoundMessage(MessageResult.CustomAction);
                msg.SelectionArgs = GetSelectionArgs(restoreQueue[i]);
                msg.Result = MessageResult.Restore;
                msg.SelectedValue = restoreQueue[i];
                _userSelection.Add(restoreQueue[i]);
                // Positive values restore as coins with their number, and -2 and -1 as multiplier
                // and picks; zero or other negatives set neither key, but the message is still
                // queued.
                if (restoreIcons[i]>0)
                {                   
                    msg.SetValue("ItemValue", restoreIcons[i]);
                    msg.SetValue("ElementName", "coins");                    
                }
                else if (restoreIcons[i] == -2)
                {
                    msg.SetValue("ItemValue", "");
                    msg.SetValue("ElementName", "multiplier");
                }
                else if (restoreIcons[i] == -1)
                {
                    msg.SetValue("ItemValue", "");
                    msg.SetValue("ElementName", "picks");
                }
                RestoreMessages.Add(msg);
            }
            // RestoreMessages now holds the hide action first and then each choice in its stored
            // order, and the start message opens round 1.
            return new NextRoundMessage(1, startMessage);
        }
    }
}
