/*
 * Runs a pick bonus game in which the player picks two of twelve slots per round, and each pick's
 * win builds up a running total toward a list of rising goal thresholds. ConvertResponseToMessage
 * records each server pick. Once both picks of a pair are in, GetPickedSlotsFeedbackMessages
 * replays their wins through GetSlotWinMessages, which splits a win that crosses a goal and
 * advances _subStageIndex. _lastTotalWin, _subStageIndex and _currentProgress are shared running
 * state that drives the goal labels and the progress bar animation. CreateRestoreMessages rebuilds
 * that state from saved picks, and OnUserSelection turns the first selection into a local start
 * instead of a server request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V2.Widgets;
using Evtero.Utils;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
	public class MiniGame63 : MiniGamePluginV3.MiniGamePluginV3
	{
        #region fields

        /// <summary>
        /// Cumulative goal thresholds taken from the bonus values, e.g. [100, 250] means the second
        /// goal is 150 past the first.
        /// </summary>
        private List<int> _initValues;
        private const int ITEM_COUNT = 12;
        private const int PICK_COUNT = 2;
	    /// <summary>
	    /// Picks left in the current pair; decremented after each pick message and reset to
	    /// PICK_COUNT when the pair's feedback is enumerated.
	    /// </summary>
	    private int _picks = PICK_COUNT;
        /// <summary>
        /// Running total of win already shown on the progress bar, i.e. the end value of the last
        /// win message.
        /// </summary>
        private int _lastTotalWin;
        /// <summary>
        /// Number of goals reached so far; equals _initValues.Count once every goal is passed.
        /// </summary>
        private int _subStageIndex;
        /// <summary>
        /// Progress bar fraction; each reached goal adds ONE_GOAL_PERCENT.
        /// </summary>
        private float _currentProgress;
        private const float ONE_GOAL_PERCENT = 0.2f;
        private const int GOAL_PASS_TIME = 4000;
	    private ProgressBar _progressBar;
        /// <summary>
        /// Picks of the current pair, kept until both are in and their feedback is replayed.
        /// </summary>
        private List<ItemInfo> _itemInfos = new List<ItemInfo>();
        #endregion

        #region ctor

        public MiniGame63(IGameService gameService, MinigameStartParams startParams, SlotsGame game) :
			base(1, 63, gameService, startParams, game) {	}
		#endregion

		#region protected methods

		protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);

            if (bonusMessage != null)
            {
                // Goal thresholds come from the level values; they stay null if no bonus message
                // is given.
                _initValues = bonusMessage.values;
            }

			initMessage.SetValue("multi", "X" + bonusMessage.multiplayer);

            if (_initValues != null)
            {
                initMessage.AllValues = _initValues.Cast<object>();
            }
        }

	    /// <summary>
	    /// Lazy iterator: the state changes (_picks reset, _subStageIndex and _lastTotalWin
	    /// advances, _itemInfos reset) happen only as it is enumerated, so callers must enumerate
	    /// it fully.
	    /// </summary>
	    private IEnumerable<IMessageCore> GetPickedSlotsFeedbackMessages(List<int> allValues)
		{
		    _picks = PICK_COUNT;

		    IEnumerable<object> checks = _itemInfos.Select(x => x._id).OfType<object>();

            RoundMessage highlightMessage = new RoundMessage(MessageResult.Highlight);
            highlightMessage.SetValue("Checked", checks);
            yield return highlightMessage;
                        
            if (_subStageIndex == 0)
			{
				// The progress bar is started only before any goal has been reached.
				yield return new RoundMessage(MessageResult.ProgressBarStart);
			}

			// Picks are applied in the order they were made, so each one's start value is the
			// previous pick's end value.
			for (int i = 0; i < _itemInfos.Count; i ++)
			{
			    foreach (IMessageCore message in GetSlotWinMessages(_itemInfos[i]))
			    {
			        yield return message;
                }
			}
			
			yield return GetPostSlotWinMessage(allValues);

			// While the game continues, the board is restored for the next pair and tinted with
			// the colour of the goal now in progress.
			if (BonusGameState != BonusState.Finished)
			{
				RoundMessage unhighlightMessage = new RoundMessage(MessageResult.Unhighlight);
				unhighlightMessage.Picks = _picks;
				unhighlightMessage.SetValue("Color", GetSubStageColor(_subStageIndex));
				unhighlightMessage.SelectionArgs = new SelectionEventArgs(allValues, -1);
				unhighlightMessage.SelectionArgs.RestoreDefaults = true;
				yield return unhighlightMessage;
			}

			// Clears the pair so the next two picks start a fresh list.
			_itemInfos = new List<ItemInfo>();
		}

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
			// Round 0 is started locally in OnUserSelection, so only later rounds carry a server
			// pick.
			if (MiniGameEngine.CurrentRoundIndex > 0)
			{
			    _itemInfos.Add(new ItemInfo
			    {
			        _id = response.userSelection,
			        _win = Convert.ToInt32(response.levelAmount)
			    });

                // Built before the decrement, so the message's Picks value of _picks - 1 is the
                // count left after this pick.
                yield return GetSlotPickMessage(response.userSelection);
			    _picks--;

				if (_picks == 0)
				{
				    foreach (IMessageCore message in GetPickedSlotsFeedbackMessages(response.icons.Select(x => (int) x).ToList()))
				    {
				        yield return message;
				    }
				}

			    if (BonusGameState == BonusState.Finished)
				{
                    // A win means every goal threshold was reached, e.g. _subStageIndex 2 with two
                    // thresholds.
                    bool win = _subStageIndex == _initValues.Count;

					if (win)
					{
						yield return new RoundMessage(MessageResult.AddSummarizedWin) {TotalWin = Convert.ToInt32(response.amount)};
					}

					RoundMessage coinsMessage = new RoundMessage(MessageResult.UpdateCoinsState);
					coinsMessage.SetValue("CoinsState", win ? "play" : "lose");
					yield return coinsMessage;

					// Only a winning game gets a finish formula built from the total win,
					// multiplier and bet.
					string finishFormula = win 
						? BonusHelper.GetFinishFormula(response.totalWin, response.multiplayer, (int)response.totalbet) 
						: null;

					IRoundMessage roundMessage = GetFinishMessage(response, finishFormula);
					roundMessage.SetValue("resultState", win ? "win" : "lose");


                    yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, roundMessage);
				}
			}
		}
        #endregion

        #region private methods

        /// <summary>
        /// Animates the bar linearly from one fraction to another over time; the widget is looked
        /// up lazily when the action starts, and value changes are ignored if it is not found.
        /// </summary>
        private AbstractAction GetProgeressBarAction(float from, float to, int time)
        {
            InterpolateIntervalAction<float> action = new 
                InterpolateIntervalAction<float>().WithParameters(time, from, to, MathHelper.LinearInterpolation);

            action.Beginning += () =>
            {
                if (_progressBar == null)
                {
                    _progressBar = Scene.FindById<ProgressBar>("progress");
                }
            };

            action.ValueChange += x =>
            {
                if (_progressBar != null)
                {
                    _progressBar.Numeric.Value = x;
                }
            };

            return action;
        }

        /// <summary>
        /// Returns positions 0..icons.Count-1 that are not in the current pair's picks.
        /// </summary>
        private List<int> GetNotChechedIndexes(IReadOnlyList<int> icons)
        {
            List<int> notCheckedIndexes = new List<int>();

            for (int i = 0; i < icons.Count; i ++)
            {
                if (_itemInfos.Where(x => x._id == i).Count() == 0)
                {
                    notCheckedIndexes.Add(i);
                }
            }

            return notCheckedIndexes;
        }

	    private RoundMessage GetPostSlotWinMessage(List<int> allValues)
	    {
            RoundMessage roundMessage = new RoundMessage(MessageResult.PostHighlight);
            roundMessage.SetValue("Checked", _itemInfos.Select(x => x._id).OfType<object>());
            roundMessage.SetValue("NotChecked", GetNotChechedIndexes(allValues).Cast<object>());

	        roundMessage.AllValues = allValues.OfType<object>();

	        return roundMessage;
	    }

        /// <summary>
        /// Colour for the goal in progress; 0 and anything above 3 fall back to "default".
        /// </summary>
        private string GetSubStageColor(int subStage)
		{
		    switch (subStage)
		    {
		        case 1: 
                    return "blue";
                case 2:
                    return "green";
                case 3:
                    return "violet";
                default:
                    return "default";
		    }
		}

	    /// <summary>
	    /// Converts a win into bar progress relative to the current goal's width, e.g. thresholds
	    /// [100, 250], goal 1, win 75: 75 * 0.2 / 150 = 0.1 added to _currentProgress.
	    /// </summary>
	    private float GetNextProgress(float valPromotion)
	    {
		    float promForEnd = _initValues[_subStageIndex];

            if (_subStageIndex > 0)
            {
                promForEnd -= _initValues[_subStageIndex - 1];
            }

            return valPromotion * ONE_GOAL_PERCENT / promForEnd + _currentProgress;
        }

		private void AddProgressBarLogic(RoundMessage msg, float valPromotion, int time)
		{
		    float nextVal;

            // Once all goals are passed there is no width to divide by, so the bar goes straight
            // to full.
            if (_subStageIndex < _initValues.Count)
            {
                nextVal = GetNextProgress(valPromotion);
            }
            else
            {
                nextVal = 1f;
            }

            // When the value does not change, an empty zero-length action keeps the "ProgressBar"
            // key present without animating.
            msg.DynamicActions.Add("ProgressBar",
                _currentProgress != nextVal
                    ? GetProgeressBarAction(_currentProgress, nextVal, time)
                    : new EmptyIntervalAction(0));

            _currentProgress = nextVal;
		}

        private IMessageCore GetSlotPickMessage(int selection, bool skipSound = false)
        {
            RoundMessage message = new RoundMessage(MessageResult.NextPick)
            {
                SelectedValue = selection,
                Picks = _picks - 1,
                SelectionArgs = GetSelectionArgs(selection),
            };

            if (message.Picks == 0)
            {
                message.SetValue("DialogState", "need");
                // On the last pick of the pair no other slot stays selectable.
                message.SetValue("NotChecked",  new List<int>());
            }
            else
            {
                message.SetValue("DialogState", skipSound ? "default" : "another");

                List<int> notChecked = new List<int>();

                // Otherwise every slot except the one just picked is listed as still open.
                for (int i = 0; i < ITEM_COUNT; i ++)
                {
                    if (i != selection)
                    {
                        notChecked.Add(i);
                    }
                }

                message.SetValue("NotChecked", notChecked);
            }

            // Amount still missing for the current goal, e.g. threshold 100 with 80 already won
            // gives 20.
            message.SetValue("OddMoney", _initValues[_subStageIndex] - _lastTotalWin);

            return message;
        }

        /// <summary>
        /// Builds one win step from startVal to endVal; slotWin is the figure shown, while realWin
        /// (endVal - startVal) drives the goal countdown, timing and bar.
        /// </summary>
        IMessageCore GetSlotWinMessage(int id, int startVal, int endVal, int slotWin)
        {
            RoundMessage message = new RoundMessage(MessageResult.Win)
            {
                SelectedValue = id
            };

            message.SetValue("StartValue", startVal);
            message.SetValue("EndValue", endVal);

            float realWin = endVal - startVal;

            message.SetValue("Win", slotWin);

            if (_subStageIndex < _initValues.Count)
            {
                // Read before _lastTotalWin is updated, so this is what remains of the goal after
                // this step; a step that ends exactly on the goal gives 0.
                message.SetValue("DecrementGoal", _initValues[_subStageIndex] - _lastTotalWin - realWin);
            }
            else
            {
                message.SetValue("DecrementGoal", 0);
            }

            int time;

            if (_subStageIndex < _initValues.Count)
            {
                int goalVal = _initValues[_subStageIndex] - (_subStageIndex > 0 ? _initValues[_subStageIndex - 1] : 0);
                // Animation length scales with the share of the goal covered, e.g. 30 of a
                // 150-wide goal: 30 * 4000 / 150 = 800.
                time        = (int) (realWin * GOAL_PASS_TIME / goalVal);
            }
            else
            {
                time = GOAL_PASS_TIME;
            }

            message.SetValue("Time", time);

            AddProgressBarLogic(message, realWin, time);

            // Must come after the progress and goal values above, which read the previous total.
            _lastTotalWin = endVal;

			return message;
        }

	    private IMessageCore GetGoalRichedMessage()
	    {
			RoundMessage message = new RoundMessage(MessageResult.UpdateTab);

		    if (_initValues != null)
		    {
			    // Clamped so that, after the last goal is reached, the box index stays on the last
			    // goal.
			    message.SetValue("GoalBoxIndex", _subStageIndex < _initValues.Count ? _subStageIndex : _initValues.Count - 1);
		    }

		    message.SetValue("GoalTabIndex", _subStageIndex);
			message.SetValue("PrevGoalIndex", _subStageIndex - 1);

			return message;
	    }

		/// <summary>
		/// Splits a win that crosses the current goal into two steps. Example: thresholds [100,
		/// 250], total 80, win 50: first a step 80→100 showing 20, then goal 1 is reached, then a
		/// step 100→130 showing 50.
		/// </summary>
		private IEnumerable<IMessageCore> GetSlotWinMessages(ItemInfo info)
	    {
	        int finalWin = info._win;

            if (_subStageIndex < _initValues.Count && _lastTotalWin + info._win > _initValues[_subStageIndex])
            {
                finalWin = _lastTotalWin + info._win - _initValues[_subStageIndex];

                yield return GetSlotWinMessage(info._id, _lastTotalWin, _initValues[_subStageIndex], info._win - finalWin);

                _subStageIndex++;

				yield return GetGoalRichedMessage();

                // If nothing is left over after the split, the second step would be empty, so it
                // is skipped.
                if (finalWin == 0)
                {
                    yield break;
                }
            }

            yield return GetSlotWinMessage(info._id, _lastTotalWin, _lastTotalWin + finalWin, info._win);

            // A win that lands exactly on a threshold is not split above, so the goal is advanced
            // here instead.
            if (_subStageIndex < _initValues.Count && _lastTotalWin == _initValues[_subStageIndex])
            {
                _subStageIndex++;
                yield return GetGoalRichedMessage();
            }
	    }

	    private IMessageCore GetRestoreMessage()
		{
			RoundMessage message = new RoundMessage(MessageResult.InitProgressBar);

			List<int> overcomedIndexes = new List<int>();

			// Inclusive bound, so the goal in progress is listed together with those already
			// passed.
			for (int i = 0; i <= _subStageIndex; i ++)
			{
				overcomedIndexes.Add(i);
			}

		    message.TotalWin = _lastTotalWin;

		    message.SetValue("Color", GetSubStageColor(_subStageIndex));
			message.SetValue("OvercomedIndexes", overcomedIndexes);
			message.SetValue("SubStage", _subStageIndex);

			int valPromotion = _lastTotalWin;

			if (_initValues != null)
			{
				// Progress inside the current goal is measured from the previous threshold, e.g.
				// total 130 past threshold 100 gives 30.
				if (_subStageIndex - 1 >= 0)
				{
                    valPromotion = _lastTotalWin - _initValues[_subStageIndex - 1];
                }
			}

            // The base is set from the goals reached before the partial progress is added on top.
            _currentProgress = _subStageIndex * ONE_GOAL_PERCENT;

			_currentProgress = GetNextProgress(valPromotion);
			// Captures a copy so later changes to _currentProgress do not alter the value applied
			// when the action starts.
			float progressForLambda = _currentProgress;

		    EmptyIntervalAction action = new EmptyIntervalAction(0);

		    message.DynamicActions.Add("ProgressBar", action);

			// Sets the bar at once, without animation, when the restore action begins.
			action.Beginning += () =>
			{
				if (_progressBar == null)
				{
					_progressBar = Scene.FindById<ProgressBar>("progress");
				}
				if (_progressBar != null)
				{
					_progressBar.Numeric.Value = progressForLambda;
				}
			};

			return message;
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
	    {
	        RoundMessage initMessage = new RoundMessage(MessageResult.Init);

            InitializeStartMessage(initMessage, bonusMessage);

            List<int> savedIndexes = bonusMessage.additionalIcons.Cast<int>().ToList();

            // No saved picks means restoring to the very start of the game.
            if (savedIndexes == null || savedIndexes.Count == 0)
            {
                RestoreMessages.Add(new RoundMessage(MessageResult.InitAgain));
            }
	        else if (bonusMessage.userChoices != null 
					&& bonusMessage.userChoices.Count > 0)
			{
                // A single saved pick is the first pick of the first pair, so there is no earlier
                // total to rebuild.
                if (savedIndexes.Count == 1)
                {
			        _itemInfos.Add(new ItemInfo
			        {
			            _id = savedIndexes[0],
			            _win = Convert.ToInt32(bonusMessage.userChoices[0])
			        });
			        RestoreMessages.Add(GetSlotPickMessage(savedIndexes[0]));
			        _picks--;
                }
                else
                {
                    // An even number of saved picks ends on a complete pair, which is replayed in
                    // full; an odd number ends on one pick that is still waiting for its partner.
                    int togglesNumber = (savedIndexes.Count % 2 == 0) ? 2 : 1;

                    // Only the wins before the trailing picks count toward the restored total,
                    // e.g. five saved picks: the first four wins are summed and the fifth is
                    // replayed.
                    for (int i = 0; i < bonusMessage.userChoices.Count - togglesNumber; i ++)
                    {
                        _lastTotalWin += bonusMessage.userChoices[i];
                    }

					// The goals reached are counted from the restored total against each
					// threshold; since the thresholds rise, this ends at the number of thresholds
					// reached.
					for (int i = 0; i < _initValues.Count; i ++)
					{
				        if (_lastTotalWin >= _initValues[i])
				        {
					        _subStageIndex = i + 1;
				        }
					}

                    RestoreMessages.Add(GetRestoreMessage());

			        int index = savedIndexes.Count - togglesNumber;

			        _itemInfos.Add(new ItemInfo
			        {
				        _id = savedIndexes[index],
				        _win = Convert.ToInt32(bonusMessage.userChoices[index])
			        });
			        RestoreMessages.Add(GetSlotPickMessage(savedIndexes[index], skipSound: true));
			        _picks--;

			        if (togglesNumber == 2)
			        {
				        index = savedIndexes.Count - 1;

				        _itemInfos.Add(new ItemInfo
				        {
					        _id = savedIndexes[index],
					        _win = Convert.ToInt32(bonusMessage.userChoices[index])
				        });
				        RestoreMessages.Add(GetSlotPickMessage(savedIndexes[index]));
				        _picks--;

				        // With a full pair restored, the last saved level's values feed the same
				        // feedback sequence as live play, which also applies the pair's wins and
				        // resets _itemInfos.
				        foreach (IMessageCore message in GetPickedSlotsFeedbackMessages(bonusMessage.savedDataByLevels
					        .Last()
					        .Cast<int>()
					        .ToList()))
				        {
					        RestoreMessages.Add(message);
				        }
			        }

                }
	        }

            return new NextRoundMessage(1, initMessage);
        }

		protected override void OnUserSelection(object sender, SelectionEventArgs e)
		{
		    // The first selection only starts the game: an Init message is processed and play
		    // moves to round 1, with no call to the base handler.
		    if (MiniGameEngine.CurrentRoundIndex == 0)
		    {
		        RoundMessage roundMessage = new RoundMessage(MessageResult.Init);
                MiniGameEngine.ProceedMessage(roundMessage, false);

                MiniGameEngine.ProceedMessage(new NextRoundMessage(1, roundMessage), false);

                return;
		    }

		    base.OnUserSelection(sender, e);
		}

        #endregion

        /// <summary>
        /// One pick of the current pair: the slot position and that pick's own win.
        /// </summary>
        private class ItemInfo
        {
            public int _id;
            public int _win;
        }
    }
}
