/*
 * Drives a pick game in which each pick, given by index, is turned into a short run of round
 * messages for the client: an optional message to move to a side, then the pick result, and, once
 * the bonus state is reached, the closing messages. The side comes from the picked index, and the
 * start side of each pick is the throw side of the one before, so picks must be handled in order.
 * Two counters, one for Bone results and one for Maracas results, are shared by the message
 * builders and decide level, blink states, finish type and the divided total. On restore, the same
 * builders replay the stored picks to rebuild this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common;
using ZALVETIA.Machines.Shared;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Minigame.MiniGame43
{
    public class MiniGame43 : MiniGamePluginV3.MiniGamePluginV3
    {
        private const int MAX_LEVEL = 3;
        private const int COUNT_PICS = 20;
        private const int SIDE_SPLITTER = 9;
        private const int ItemIdxIncludeLeft = 5;
        private const int ItemIdxIncludeRight = 14;
        private const int Multiplier = 4;
        private const string DefaultState = "deafult";
        private const string DefaultGoAroundManValue = "default";
        /// <summary>
        /// Counts Maracas results (BonusWin) seen so far; raised only in SetCountWinItem, so each
        /// round message built adds to it, restored ones included.
        /// </summary>
        private int _maracasInvoke;
        private int _boneInvoke;
        /// <summary>
        /// Side the current pick starts from; becomes the throw side once a pick's messages are
        /// done.
        /// </summary>
        private MoveSide _currentStartMovingSide;
        private MoveSide _nextStartMovingSide;
        private MoveSide _currentTrowSide;
        /// <summary>
        /// Set at the end of ConvertResponseToMessage and cleared in OnRoundReady; while it is
        /// false, the next pick sends a side message even if the side did not change.
        /// </summary>
        private bool _roundIsRuning;
        /// <summary>
        /// Selection and level amount of the last pick, kept so that OnRoundReady can build its
        /// go-home message after the pick's messages have run.
        /// </summary>
        private int _lastSelection;
        private int _amount;

        #region constructors

        public MiniGame43(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
                : base(1, 43, gameService, startParams, game)
        {
            InitParams();
        }

        #endregion constructors

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            initMessage.Picks = COUNT_PICS;
	        initMessage.SetValue("StartMovingSide", MoveSide.left.ToString());
            initMessage.SelectedValue = 4;
        }

        protected void InitParams()
        {
            // Every pick starts from the left, matching the StartMovingSide sent in the start
            // message; the throw side stays none until a pick is made.
            _currentStartMovingSide = MoveSide.left;
            _currentTrowSide = MoveSide.none;
            _nextStartMovingSide = MoveSide.left;
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // Choices and icon types are read by the same index, so the loop below expects both
            // lists, and bonusMessage.icons, to be at least as long as the choices list.
            var choises = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var icons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");

            var total = 0;
            var winValue = 0;
            var userSelect = 0;
            for (var i = 0; i < choises.Count; i++)
            {
                userSelect = choises[i];
                var value = (WinResult) icons[i];

                winValue = (int)bonusMessage.icons[i]; 
                total += winValue;

                // Replays a live pick: a side message only when the side changes, then the round
                // message, whose builder also raises the Bone or Maracas counter, so the counters
                // are rebuilt as the picks are replayed.
                _currentTrowSide = GetMoveSide(userSelect);
                _nextStartMovingSide = _currentTrowSide;

                if (_nextStartMovingSide != _currentStartMovingSide)
                {
                    var restoreSideMessage = CreateGoSideMessage(total, winValue, userSelect);
                    RestoreMessages.Add(restoreSideMessage);
                } 

                var restoreRoundMessage = CreateRoundMessage(total, winValue, userSelect, value);
                RestoreMessages.Add(restoreRoundMessage);  
                _currentStartMovingSide = _currentTrowSide;
            }
            // After the loop, the go-home message uses the last pick's values; with no stored
            // choices it is sent with zeros and the left side.
            var restoreGoToHome = CreateGoAroundMessage(total, winValue, userSelect);
            RestoreMessages.Add(restoreGoToHome);

            var roundMessage = new RoundMessage(MessageResult.Restored);
            InitializeStartMessage(roundMessage, bonusMessage);
	        return new NextRoundMessage(1, roundMessage);
        }

        private MoveSide GetMoveSide(int idx)
        {
            // Indices up to SIDE_SPLITTER go right except ItemIdxIncludeLeft, and
            // ItemIdxIncludeRight is the only higher index that goes right. For example, 3 and 14
            // give right, while 5 and 12 give left.
            if((idx <= SIDE_SPLITTER && idx != ItemIdxIncludeLeft) || idx == ItemIdxIncludeRight)
            {
                return MoveSide.right;
            }
            return MoveSide.left;
        }

		protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
	    {
		    base.OnRoundReady(sender, e);
		    // Clearing the flag here makes the next pick start with a side message.
		    _roundIsRuning = false;
		    if (!MiniGameEngine.IsBusy)
		    {
				if (e.RoundContext.Result == MessageResult.BonusLoose || e.RoundContext.Result == MessageResult.BonusWin || e.RoundContext.Result == MessageResult.BonusOver)
				{
					// After a Bone, Maracas or Coin result, and only when the engine is idle, the
					// figures are sent home with the amount and selection kept from the last pick.
					var message = CreateGoAroundMessage(0, _amount, _lastSelection);
					MiniGameEngine.ProceedMessage(message, false);
				}
			} 
	    }

        /// <summary>
        /// An iterator, so none of this runs until the caller enumerates it; the side updates at
        /// the end run only after the last message has been taken.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
	        _lastSelection = response.userSelection;
            _currentTrowSide =  GetMoveSide(response.userSelection);
            _nextStartMovingSide = _currentTrowSide;

            var totalWin = (int)response.amount;
            var selected = (int)response.levelAmount;
            _amount = selected;
            var isChange = _nextStartMovingSide != _currentStartMovingSide;
            // Same as isChange || !_roundIsRuning: the side message is sent when the side changes
            // or when this is the first pick since the round was ready.
            if ( isChange || !isChange && !_roundIsRuning)
            {
			   yield return CreateGoSideMessage(totalWin, selected, response.userSelection);
            }

            // Before the bonus state, the type is the value of the last zIcon; in the bonus state,
            // it is read from values at the picked index.
            var selectionType = BonusGameState != BonusState.Bonus ? (WinResult)response.zIcons.Last().value
                    : (WinResult)response.values[response.userSelection];

			yield return CreateRoundMessage(totalWin, selected, response.userSelection, selectionType);
            
            if (BonusGameState == BonusState.Bonus)
            {
                // Super bonus only when Maracas results strictly outnumber Bone results; the same
                // test divides the round total in CreateRoundMessage.
                if (_maracasInvoke > _boneInvoke)
                {
                    yield return new RoundMessage(MessageResult.Restored)
                    {
                        Result = MessageResult.SuperBonusStarted,
                        TotalWin = totalWin,
                        SelectedValue = Multiplier
                    };
                }

                var finishMessage = new RoundMessage(MinigameEngine.Infrastructure.Messaging.MessageResult.Restored)
                {
                    Result = MessageResult.BonusEnded
                };
                SetFinishInformation(finishMessage, response.values, response.zIcons);
                yield return finishMessage;

                // The final finish message goes out wrapped as round 2; the queue is then cleared
                // and stopped, so no later message of this pick is queued.
                var finishMessage2 = GetFinishMessage(response, null);
                finishMessage2.SetValue("FinishWinType", GetFinishType());
                yield return new NextRoundMessage(2, finishMessage2);
                
                ClearMessagesQuery();
                StopMessagesQueue(true);
            }

            _currentStartMovingSide = _currentTrowSide;
            _roundIsRuning = true;

        }

        private string GetFinishType()
        {
            // A tie counts as "big", although a tie does not start the super bonus.
            return _boneInvoke <= _maracasInvoke ? "big" : "small";
        }

        private IMessageCore CreateGoAroundMessage(int totalWin, int selectedValue, int selectionIndex)
        {
            var message = GetRoundMessage(totalWin, COUNT_PICS, selectedValue, selectionIndex);
            message.SetValue("NextStartMovingSide", _nextStartMovingSide.ToString());
            var leftMan = DefaultGoAroundManValue;
            var rightMan = DefaultGoAroundManValue;
            // Only the man on the next start side is marked, with L or R; for none both keep the
            // default value.
            switch (_nextStartMovingSide)
            {
                case MoveSide.left:
                    leftMan = "L";
                    break;
                case MoveSide.right:
                    rightMan = "R";
                    break;
            }

            message.SetValue("GoAroundLeftMan", leftMan);
            message.SetValue("GoAroundRightMan", rightMan);
            message.Result = MessageResult.GoToHome;
            return message;
        }

        private IMessageCore CreateGoSideMessage(int totalWin, int selectedValue, int selectionIndex)
        {
            var message = GetRoundMessage(totalWin, COUNT_PICS, selectedValue, selectionIndex);
            message.SetValue("StartMovingSide", _currentStartMovingSide.ToString());
            message.SetValue("TrowSide", _currentTrowSide.ToString());
            return message;
        }

        private IMessageCore CreateRoundMessage(int totalWin, int selectedValue, int selectionIndex, WinResult selectionType)
        {

	        var message = GetRoundMessage(totalWin, COUNT_PICS, selectedValue, selectionIndex);
            message.Result = GetMessageResult(selectionType);
            
            // The counter is raised before the checks below, so they already include this pick's
            // result.
            SetCountWinItem(message.Result);
            if (BonusGameState == BonusState.Bonus && _maracasInvoke > _boneInvoke)
            {
                // Integer division by Multiplier: a total of 1003 becomes 250.
                message.TotalWin /= Multiplier;
            }

            message.SetValue("StartMovingSide", _currentStartMovingSide.ToString());
									
			if (message.Result == MessageResult.BonusLoose || message.Result == MessageResult.BonusWin || message.Result == MessageResult.BonusOver)
			{
				message.SetValue("NextStartMovingSide", _nextStartMovingSide.ToString());
				message.SetValue("TrowSide", _currentTrowSide.ToString());

                // Coin results (BonusOver) get no table values, because GetWinVariableName and
                // GetWinTableValue throw for anything but Bone or Maracas.
                if (message.Result != MessageResult.BonusOver)
                {
                    var variableName = GetWinVariableName(message.Result);
                    var tableValue = GetWinTableValue(message.Result);
                    message.SetValue(variableName, tableValue);
                    AppendBlinkParameters(message);
                    var flyItemCounter = GetFlyItemCounter(message.Result);
                    message.SetValue("FlyItemCount", flyItemCounter);
                    message.SetValue("Level", GetLevel().ToString());
                }
			}
            
            return message;
        }

        private void AppendBlinkParameters(IRoundMessage message)
        {
            // True only when both counters equal MAX_LEVEL - 1 (2 and 2); then the default blink
            // states are set to DefaultState and not to the table states.
            var defaultBlink = _maracasInvoke == _boneInvoke && _maracasInvoke == MAX_LEVEL - 1;
            message.SetValue("BoneBlinkState", GetBonesTableState());
            message.SetValue("MaracasBlinkState", GetMaracasTableState());
            message.SetValue("DefaultBoneBlinkState", !defaultBlink ? GetBonesTableState() : DefaultState);
            message.SetValue("DefaultMaracasBlinkState", !defaultBlink ? GetMaracasTableState() : DefaultState);
        }

        private void SetCountWinItem(MessageResult result)
        {
            switch (result)
            {
                case MessageResult.BonusLoose:
                    _boneInvoke += 1;
                    break;
                case MessageResult.BonusWin:
                    _maracasInvoke += 1;
                    break;
            }
        }

        /// <summary>
        /// Read after SetCountWinItem, so the first Bone result gives 1 and the second gives 2.
        /// </summary>
        private int GetFlyItemCounter(MessageResult result)
        {
            switch (result)
            {
                case MessageResult.BonusLoose:
                    return _boneInvoke;
                case MessageResult.BonusWin:
                    return _maracasInvoke;
                default:
                    return 1;
            }
        }

        private string GetWinTableValue(MessageResult messageResult)
        {
            switch (messageResult)
            {
                case MessageResult.BonusLoose:
                    return GetBonesTableState();
                case MessageResult.BonusWin:
                    return GetMaracasTableState();
                default:
                    throw new ArgumentOutOfRangeException("messageResult");
            }
        }

        private string GetWinVariableName(MessageResult messageResult)
        {
            switch (messageResult)
            {
                case MessageResult.BonusLoose:
                    return "BoneState";
                case MessageResult.BonusWin:
                    return "MaracasState";
                default:
                    throw new ArgumentOutOfRangeException("messageResult");
            }
        }

        private int GetLevel()
        {
            // One above the higher counter, capped at MAX_LEVEL. With bones 1 and maracas 0 this
            // gives 2, and with maracas 3 it gives 4, capped to 3.
            var max = Math.Max(_boneInvoke, _maracasInvoke) + 1;
            if (max > MAX_LEVEL)
            {
                return MAX_LEVEL;
            }
            return max;
        }

        /// <summary>
        /// Throws for any value other than the three listed members, so an unknown icon value stops
        /// building the message.
        /// </summary>
        private MessageResult GetMessageResult(WinResult value)
        {
            switch (value)
            {
                case WinResult.Coin: return MessageResult.BonusOver;
                case WinResult.Bone: return MessageResult.BonusLoose;
                case WinResult.Maracas: return MessageResult.BonusWin;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        #region Utils

        private void SetFinishInformation(IRoundMessage message, IEnumerable<int> types, List<Icon> values)
        {
            // Select is lazy, so the states are worked out when the value is read. Unknown types
            // are shown as dimmed coins.
            var availableState = types.Select(valType =>
            {
                switch (valType)
                {
                    case (int)WinResult.Coin:
                        return "dimmed_coins";
                    case (int)WinResult.Bone:
                        return "dimmed_bones";
                    case (int)WinResult.Maracas:
                        return "dimmed_maracas";
                    default:
                        return "dimmed_coins";
                }
            });
            message.AllValues = values.Select(item => item.value).Cast<object>();
            message.SetValue("NotSelectedItemState", availableState);
        }

        private string GetMaracasTableState()
        {
            // A zero or negative count gives DefaultState; otherwise the name carries the count,
            // for example "maracas2".
            return _maracasInvoke <= 0 ? DefaultState : string.Format("maracas{0}", _maracasInvoke);
        }

        private string GetBonesTableState()
        {
            return _boneInvoke <= 0 ? DefaultState : string.Format("bones{0}", _boneInvoke);
        }

        #endregion Utils

        private enum MoveSide
        {
            left,
            right,
            none
        }

        /// <summary>
        /// The members take 0, 1 and 2 in order, which the int casts of icon values and the case
        /// labels in SetFinishInformation rely on.
        /// </summary>
        [Flags]
        private enum WinResult
        {
            Coin,
            Bone,
            Maracas
        }
    }
}
