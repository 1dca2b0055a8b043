/*
 * Builds the burger for a pick-a-prize bonus round and turns each server response into round
 * messages that stack ingredient scenes on a dish, start pick animations and update wins and
 * multipliers. AppendIngredient runs once per pick: UpdateCookingState moves the state WaitCooking
 * → Cooking → Cooked, and GetCookStepMessage then adds the picked ingredient. The instance keeps
 * the running state across picks: the step counter, the last ingredient and holder ids, the bacon
 * count, the multiplier and the previous total win. GetRestoredBurger rebuilds the same state and
 * the stacked scene when a saved bonus level is resumed, and GetBurgerState names the finished
 * burger from its ingredient mix.
 */
using Evtero.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Core.Components;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Ext.Actions.Move;
// The rounds of 040's engine hold V3 nodes: the round's scene and the prizes loaded into it are containers.
using SceneObject = Evtero.Scene.V3.ContainerNode;
using BitmapTextSceneObject = Evtero.Scene.V3.BitmapTextNode;
using ReelsEngine;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.MiniGame107
{
	class BurgerBuilder
	{
		#region [const]
	
		/// <summary>
		/// Number of pick items on the board; indexes 0 to 24 are used for multiplier states and
		/// not-selected items.
		/// </summary>
		const int MaxPicks = 25;
		const int BunBurgerBunsCount = 2;
		/// <summary>
		/// Once _step reaches this value, no more pick animations are started after an ingredient
		/// is added.
		/// </summary>
		const int MaxStepToShowPickAToping = 16;
		/// <summary>
		/// From this step on, the multiplier message targets the bun_multiplier element instead of
		/// the last ingredient's bun.
		/// </summary>
		const int MaxStepToMovingMultiplierPanel = 23;
		const int MaxBacons = 6;
		const int MinFullLoadedBurgerIngredientsCount = 20;
		/// <summary>
		/// Ingredient type codes as they arrive in the response's additional icons; 0 is the bun
		/// that starts and ends the burger.
		/// </summary>
		const int Bun = 0;
		const int Bacon = 1;
		const int Chicken = 6, Chili = 5;

		/// <summary>
		/// Each of these groups is tested as a whole by GetBurgerState to pick a burger name.
		/// </summary>
		static readonly int[] BEEF = { 2, 3, 4 };
		static readonly int[] CHEESES = { 7, 8, 9 };
		static readonly int[] VEGETABLES = { 11, 12, 13, 14, 15, 16, 17 };
		static readonly int[] SAUCES = { 18, 19, 20, 21 };

		const string BaconPattern = "bacon{0}";
		const string BaconSoundId = "bacon_sound";
		const string BgStateKey = "BgState";
		const string BlueBgState = "blue";
		public const string CUSTOM_ACTIONS_KEY = "CustomActions";
		const string DefaultState = "default";
		const string DelayStatePattern = "delay_{0}";
		const string DimState = "dim";
		const string DishHolderId = "dish_holder";
		const string DishId = "dish";
		const string ElementIdKey = "ElementId";
		const string EventIdKey = "EventId";
		const string FindABunState = "find_a_bun";
		const string HolderPattern = "{0}.holder";
		const string IngredientIdKey = "IngredientId";
		const string IngredientPathKey = "IngredientPath";
		const string IngredientPattern = "Ingredient{0}";
		const string IngredientTypeKey = "IngredientType";
		const string ItemPattern = "item_{0}";
		const string MilipliersIndexesKey = "MilipliersIndexes";
		const string MilipliersStatesKey = "MilipliersStates";
		const string MultiplierKey = "Multiplier";
		const string MultiplierStatePattern = "mult_x{0}";
		const string NotSelectedItemsKey = "NotSelectedItems";
		const string PrizePathPattern = "prize{0}.object";
		const string PrizePattern = "prize{0}";
		const string RestoredTypesKey = "RestoredTypes";
		const string RestoredValuesKey = "RestoredValues";
		const string SelectedItemsKey = "SelectedItems";
		public const string START_SOUND_STATE = "StartSoundState";
		const string StateState = "anim";
		const string StaticState = "static";
		const string TargetHolderKey = "TargetHolder";
		const string TopPath = "top";
		const string WimState = "win";
		const string WinTxtId = "win_txt";
		const string YellowBgState = "yellow";
		const string BunMultiplierId = "bun_multiplier";

		#endregion

		#region [methods]
		
		/// <summary>
		/// Rebuilds the builder's state from a saved level and returns the message that resumes
		/// picking. It adds a RestoredBonus message to restoreMessages carrying per-pick states,
		/// values, types and multiplier states. Example: types [5,0,11,0] on ids [3,7,1,9] give
		/// events dim, win, win, win, because a bun sets win for itself and every later pick. The
		/// second bun turns the multiplier state into mult_x2 only after its own cell was set, so
		/// cells 3, 7, 1 and 9 stay default and every unpicked cell gets mult_x2.
		/// </summary>
		public IRoundMessage GetRestoredBurger(BonusLevelResponse bonusMessage, List<IMessageCore> restoreMessages)
		{
			var restoredValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
			var ids = bonusMessage.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
			var types = bonusMessage.GetAdditionalValueList<int>("PRIZE_TYPES");
			_winBaconsCount = bonusMessage.GetAdditionalValue("KEYS_COUNTER", 0);

			// Only the value at the first bacon position is scaled by the bacon count, because one
			// bacon pick can stack several bacon slices.
			if (types.Contains(Bacon)) restoredValues[types.IndexOf(Bacon)] *= _winBaconsCount;

			var res = new List<string>(restoredValues.Count);
			var milIndexes = Enumerable.Range(0, MaxPicks).ToList();
			var milStates = new string[MaxPicks];

			var curState = types.Contains(Bun) ? DimState : FindABunState;
			var mul = DefaultState;

			var mulCount = 0;
			for (var i = 0; i < ids.Count; i++)
			{
				// Each id is used as an index into a MaxPicks-long array, so ids must lie in
				// 0..24.
				milStates[ids[i]] = mul;
				if (types[i] == Bun)
				{
					++mulCount;
					curState = WimState;
					if (mulCount > 1) mul = string.Format(MultiplierStatePattern, mulCount);
				}
				res.Add(curState);
			}

			// Unpicked cells get the final multiplier state, so they show the multiplier that
			// applies to the remaining picks.
			foreach (var i in milIndexes)
				if (!ids.Contains(i))
					milStates[i] = mul;

			_burgerState = types.Contains(Bun)? BurgerState.Cooking : BurgerState.WaitCooking;

			// With no bun, _multiplier keeps its value, which is 1 on a new instance.
			if (mulCount > 0) _multiplier = mulCount;

			var restoredMessage = new RoundMessage(MessageResult.RestoredBonus);
			restoredMessage.SetValue(ElementIdKey, ids);
			restoredMessage.SetValue(EventIdKey, res);
			restoredMessage.SetValue(RestoredValuesKey, restoredValues);
			restoredMessage.SetValue(RestoredTypesKey, types);
			restoredMessage.SetValue(BgStateKey, _burgerState == BurgerState.Cooking ? YellowBgState : BlueBgState);
			restoredMessage.SetValue(MilipliersIndexesKey, milIndexes);
			restoredMessage.SetValue(MilipliersStatesKey, milStates);
			restoreMessages.Add(restoredMessage);

			var result = new RoundMessage(MessageResult.ChangeRespinState)
			{
				Result = MessageResult.EnableRespinButtons,
				TotalWin = (long)bonusMessage.bonusWinSum,
				Picks = MaxPicks
			};
			result.SetValue(START_SOUND_STATE, "sound");
			// Without a bun, BuildRestoredBurger adds an empty action and no ingredients are
			// stacked.
			result.DynamicActions.Add(CUSTOM_ACTIONS_KEY, BuildRestoredBurger(types));

			// Stored so that the next pick's bacon count is worked out from the win gained since
			// the restore.
			_previousTotalWin = bonusMessage.bonusWinSum;
			return result;
		}

		/// <summary>
		/// Order matters here: ToList enumerates UpdateCookingState fully before GetCookStepMessage
		/// runs, so the state change for this response is seen when the prize is built.
		/// IsMultiplierChanged updates _multiplier as a side effect, so it is called once per
		/// response. _previousTotalWin is set last because the bacon count needs the earlier total.
		/// </summary>
		public IEnumerable<IMessageCore> AppendIngredient(BonusLevelResponse response, SelectionEventArgs selectionArgs)
		{
            foreach (var message in UpdateCookingState(response, selectionArgs).Union(GetCookStepMessage(response, selectionArgs)).ToList())
                yield return message;

			if (IsMultiplierChanged(response))
			    yield return GetMultiplierMessage(response);

            if (_burgerState == BurgerState.Cooked && IsBunBurger(response))
                yield return GetBunBurgerMessage(response);

		    _previousTotalWin = response.amount;
		}
	    
	    /// <summary>
	    /// For a burger of only two buns, SelectedValue is the total minus the icon values counted
	    /// from the first bun's position in additionalIcons. The message targets the top bun that
	    /// was just added.
	    /// </summary>
	    private IMessageCore GetBunBurgerMessage(BonusLevelResponse response)
	    {
            var message = new RoundMessage(MessageResult.ChangeRespinState)
            {
                Result = MessageResult.EarlyWin,
                TotalWin = (long)response.amount,
                SelectedValue = (long)(response.amount - response.icons.Skip(response.additionalIcons.IndexOf(0)).Sum())
            };
            message.SetValue(TargetHolderKey, _lastIngredientId);
            return message;
        }
		#endregion

        #region [private]
        #region [fields]
	    static readonly Random _rnd = new Random();
	    /// <summary>
	    /// The round is fetched through this delegate each time, so actions built earlier still
	    /// find the round that is current when they run; a null round gives empty actions.
	    /// </summary>
	    readonly Func<IRound> _currentRound;
        readonly IContentManager _contentManager;
		/// <summary>
		/// Counts stacked ingredient pieces. It names them Ingredient{n} and drives the
		/// pick-animation and multiplier-panel thresholds; each bacon slice counts as one piece.
		/// </summary>
		int _step;
        string _lastIngredientId;
        BurgerState _burgerState = BurgerState.WaitCooking;
        int _multiplier = 1;
        /// <summary>
        /// Id of the holder the next ingredient is attached to; each added ingredient replaces it
        /// with its own {id}.holder, so pieces nest inside one another.
        /// </summary>
        string _lastHolder = "holder";
        double _previousTotalWin;
        /// <summary>
        /// Bacon slices won on the last bacon pick; GetPickStep and GetBurgerState also read it.
        /// </summary>
        int _winBaconsCount;

	    enum BurgerState
	    {
            Cooking,
            Cooked,
            WaitCooking
        }
	    #endregion

		#region [methods]
        public BurgerBuilder(Func<IRound> currentRound, IContentManager contentManager)
        {
            _currentRound = currentRound;
            _contentManager = contentManager;
        }

        /// <summary>
        /// LazyAction defers building the stacking action until it runs, when the round scene
        /// exists.
        /// </summary>
        AbstractAction BuildRestoredBurger(List<int> restoredPrizes)
        {
            return restoredPrizes.Contains(Bun) ? // has bun
                new LazyAction(() => new FuncIntervalAction(() => MakeRestoredBurger(restoredPrizes))) // add ingredients
                : (AbstractAction)new EmptyIntervalAction(0);
        }

        /// <summary>
        /// Stacks every piece from the first bun onwards directly into the scene, with no
        /// animations, then raises the dish by one holder height per piece. A bacon entry adds
        /// _winBaconsCount slices, each with a random look from bacon1 to bacon3 since Next's upper
        /// bound is exclusive. _step and _lastHolder advance per piece exactly as in live play, so
        /// later picks continue the same chain.
        /// </summary>
        void MakeRestoredBurger(List<int> restoredPrizes)
        {
            var scene = _currentRound().Scene;
            var prizes = restoredPrizes.SkipWhile(i => i != Bun).ToList(); // removes unnecessary ingredients on level restore
            var dish = scene.FindById<SceneObject>(DishId);
            var holderHeight = scene.FindById<SceneObject>(DishHolderId).GetSize().Height;
            var y = 0;
            for (var i = 0; i < prizes.Count; i++)
            {
                for (var j = 0; j < (prizes[i] == Bacon ? _winBaconsCount : 1); j++)
                {
                    y += holderHeight;
                    var prize = _contentManager.Load<Evtero.Scene.V3.AbstractNode>(string.Format(PrizePathPattern, prizes[i])) as SceneObject;
                    if (prizes[i] == Bacon)
                        prize.BfSearch<SceneObject>("bacon").PostStateMachineEvent(string.Format(BaconPattern, _rnd.Next(1, 4)));
                    _lastIngredientId = string.Format(IngredientPattern, _step++);
                    prize.Id = _lastIngredientId;
                    prize.PostStateMachineEvent(StaticState);
                    ((SceneObject)scene.FindByUniqueId(_lastHolder)).AddSceneAsChild(prize);
                    _lastHolder = string.Format(HolderPattern, _lastIngredientId);
                }
            }
            dish.TransformModel.Position = new Vector2D(dish.TransformModel.Position.X, dish.TransformModel.Position.Y + y);
            // A lone bun uses the static pick event; more pieces use the delay pattern. The static
            // string has no placeholder, so the pick step leaves it as it is.
            if (_step < MaxStepToShowPickAToping) _currentRound().ProceedMessage(StartPickAnimation(prizes.Count == 1 ? StaticState : DelayStatePattern));
        }
        #region [AppendIngredients]
	    /// <summary>
	    /// True only when the ingredients from the first bun onwards are exactly two buns, that is
	    /// a bottom and a top with nothing between.
	    /// </summary>
	    bool IsBunBurger(BonusLevelResponse response)
	    {
	        var ingredients = GetBurgerIngredients(response);
	        return ingredients.Count == BunBurgerBunsCount && ingredients.All(i => i == Bun);
	    }

	    /// <summary>
	    /// Yields the prize message, the ingredient messages and then the re-enabled respin buttons
	    /// with the new total win. The ingredient type is the last entry of additionalIcons. Picks
	    /// before the first win only update a value. _step advances here for Cooking picks, which
	    /// is why GetCookingMessages uses _step without incrementing it.
	    /// </summary>
	    IEnumerable<IMessageCore> GetCookStepMessage(BonusLevelResponse response, SelectionEventArgs selectionArgs)
		{
			var ingredientType = response.additionalIcons.Last();
			var prizeMessage = new RoundMessage(MessageResult.ChangeRespinState) {
                Result = _burgerState == BurgerState.WaitCooking ? MessageResult.UpdateValue : MessageResult.ShowPrize, 
                SelectionArgs = selectionArgs,
				SelectedValue = (long)response.levelAmount, };
            prizeMessage.SetValue(IngredientTypeKey, ingredientType);
			yield return prizeMessage;
			
			foreach (var message in FillBurgerIngredient(ingredientType, response))
				yield return message;

			var totalWin = (long)response.amount;
            // A finished burger of only two buns shows the sum of the icon values from the first
            // bun onwards instead of the response amount.
            if (_burgerState == BurgerState.Cooked && IsBunBurger(response))
                totalWin = response.icons.Skip(response.additionalIcons.IndexOf(0)).Sum();

			var message1 = new RoundMessage(MessageResult.ChangeRespinState) {
				Result = MessageResult.EnableRespinButtons,
                TotalWin = totalWin };
			yield return message1;

			if (_burgerState == BurgerState.Cooking) _step++;
		}

        /// <summary>
        /// In WaitCooking nothing is stacked, so picks before the burger starts add no scene
        /// content.
        /// </summary>
        IList<IMessageCore> FillBurgerIngredient(int ingredientType, BonusLevelResponse response)
        {
            var messages = new List<IMessageCore>();
            switch (_burgerState)
            {
                case BurgerState.Cooking:
                    messages.AddRange(ingredientType == Bacon ? GetCookingBaconMessages(ingredientType, response) : GetCookingMessages(ingredientType));
                    break;
                case BurgerState.Cooked:
                    messages.AddRange(GetCookedMessages());
                    break;
            }
            return messages;
        }

        /// <summary>
        /// The new piece goes into the current holder, and then its own holder becomes the target
        /// for the next piece. The very first piece, at step 0, uses the static pick event.
        /// </summary>
        IEnumerable<IMessageCore> GetCookingMessages(int ingredientType)
        {
            _lastIngredientId = string.Format(IngredientPattern, _step);
            var prizePath = string.Format(PrizePattern, ingredientType);
            yield return MakeAddIngredientMessage(prizePath);
            yield return PlayAnimation(_lastIngredientId, StateState, ingredientType);
            _lastHolder = string.Format(HolderPattern, _lastIngredientId);

            if (_step < MaxStepToShowPickAToping)
                yield return StartPickAnimation(_step == 0 ? StaticState : DelayStatePattern);
        }

	    /// <summary>
	    /// Works out the slice count from the win gained this pick with the multiplier removed.
	    /// Example: amount 300, previous 100, multiplier 2, level amount 25 gives 100 / 25 = 4
	    /// slices. Each slice takes its own step; the final decrement leaves one step for
	    /// GetCookStepMessage to add. Starting at step 5, the slices become Ingredient5 to
	    /// Ingredient8 and _step ends at 9. Slice i shows the running amount 25·(i+1), so 25, 50,
	    /// 75 and 100.
	    /// </summary>
	    IEnumerable<IMessageCore> GetCookingBaconMessages(int ingredientType, BonusLevelResponse response)
        {
            var prizePath = string.Format(PrizePattern, ingredientType);
            var levelAmount = response.levelAmount;
            var realWinSum = (response.amount - _previousTotalWin) / response.multiplayer;
            _winBaconsCount = (int)(realWinSum / levelAmount);
            for (var i = 0; i < _winBaconsCount; i++) {
                _lastIngredientId = string.Format(IngredientPattern, _step++);
                yield return MakeAddIngredientMessage(prizePath);
                yield return PlayAnimation(_lastIngredientId, StateState, ingredientType,
                    ChangeBaconState(_lastIngredientId + ".bacon", string.Format(BaconPattern, _rnd.Next(1, 4)), i, response.userSelection, (levelAmount * i) + levelAmount)); // multiplier doesn't include in player win
                _lastHolder = string.Format(HolderPattern, _lastIngredientId);
            }
            --_step;
            if (_step < MaxStepToShowPickAToping)
                yield return StartPickAnimation(DelayStatePattern);
        }

        /// <summary>
        /// Adds the top bun from the top scene at the current step and animates it as a bun, so the
        /// dish still moves up.
        /// </summary>
        IEnumerable<IMessageCore> GetCookedMessages()
        {
            _lastIngredientId = string.Format(IngredientPattern, _step);
            yield return MakeAddIngredientMessage(TopPath);
            yield return PlayAnimation(_lastIngredientId, StateState, Bun);
        }


        /// <summary>
        /// The ingredient and holder ids are passed by value when the message is built, so later
        /// changes to the fields do not affect the pending action.
        /// </summary>
        IMessageCore MakeAddIngredientMessage(string prizePath)
        {
            return new RoundMessage(MessageResult.NewPrizeReceived)
            {
                DynamicActions =
                {
                    {AddComponentActionsKey, AddIngredientAction(prizePath, _lastIngredientId, _lastHolder)}
                }
            };
        }

        const string AddComponentActionsKey = "AddComponentActions";
        const string BonusRoundPathPattern = "{0}.object";

        /// <summary>
        /// Loads the prize scene at once but attaches it only when the action runs. A missing
        /// round, or content that is not a container, yields an empty action.
        /// </summary>
        AbstractIntervalAction AddIngredientAction(string prizePath, string lastIngredientId, string lastHolder)
        {
            var roundController = _currentRound();
            if (roundController == null) return new EmptyIntervalAction(0);

            var scene = roundController.Scene;
            var prize = _contentManager.Load<Evtero.Scene.V3.AbstractNode>(string.Format(BonusRoundPathPattern, prizePath)) as SceneObject;
            return prize == null ? (AbstractIntervalAction)new EmptyIntervalAction(0) : new FuncIntervalAction(() =>
            {
                prize.Id = lastIngredientId;
                scene.FindByUniqueId(lastHolder).AddChild(prize);
            });
        }

        /// <summary>
        /// Wraps MoveDish in a PlayCustomActions message under the custom actions key.
        /// </summary>
        IMessageCore PlayAnimation(string elementId, string state, int ingredientType, AbstractIntervalAction beforeAnim = null)
        {
            var animMessage = new RoundMessage(MessageResult.PlayCustomActions)
            {
                DynamicActions =
                {
                    {CUSTOM_ACTIONS_KEY, MoveDish(elementId, state, ingredientType, beforeAnim)}
                }
            };
            return animMessage;
        }

        /// <summary>
        /// Runs in sequence: the optional pre-step, the element's state event (waiting for it to
        /// finish), then a 500 ms linear lift of the dish by one holder height. Chili and sauces
        /// skip the lift, so they add no height to the stack. The lazy steps read positions when
        /// they run, not when the message is built.
        /// </summary>
        AbstractIntervalAction MoveDish(string elementId, string state, int ingredientType, AbstractIntervalAction beforeAnim = null)
        {
            var round = _currentRound();
            if (round == null) return new EmptyIntervalAction(0);

            var seq = new[]
            {
                beforeAnim ?? new EmptyIntervalAction(0),
                new LazyAction(() => round.Scene.FindById<SceneObject>(elementId).PostStateMachineEventAndWait(state)),
                ingredientType == Chili || SAUCES.Contains(ingredientType)
                    ? new EmptyIntervalAction(0)
                    : new LazyAction(() =>
                    {
                        var dish = round.Scene.FindById<SceneObject>(DishId);
                        var holderHeight = round.Scene.FindById<SceneObject>(DishHolderId).GetSize().Height;
                        var animCustomAction = new MoveToPosition(dish,
                            new Vector2D(dish.TransformModel.Position.X, dish.TransformModel.Position.Y + holderHeight)) 
                            {
                                DurationInMilliseconds = 500
                            };
                        return animCustomAction.WithInterpolateFunction(Vector2D.LinearInterpolation);
                    })

            };
            return new SequenceInterval(seq);
        }

        /// <summary>
        /// Three instant steps: set the slice's bacon look, write the running amount into the
        /// picked item's win text, and play a bacon sound cycling through bacon0 to bacon5 by slice
        /// index.
        /// </summary>
        AbstractIntervalAction ChangeBaconState(string elementId, string state, int index, int userSelection, double amount)
        {
            var round = _currentRound();
            if (round == null) return new EmptyIntervalAction(0);

            var anim = new SequenceInterval(
                new FuncIntervalAction(() => ((SceneObject)round.Scene.FindByUniqueId(elementId)).PostStateMachineEvent(state)),
                new FuncIntervalAction(() => round.Scene.BfSearch<SceneObject>(string.Format(ItemPattern, userSelection)).BfSearch<BitmapTextSceneObject>(WinTxtId).TextRenderer.Text = amount.ToCommaSeparatedString()),
                new FuncIntervalAction(() => round.Scene.BfSearch<SceneObject>(BaconSoundId).PostStateMachineEvent(string.Format(BaconPattern, index % MaxBacons))));
            return anim;
        }

        /// <summary>
        /// Has a side effect: a differing response multiplier is stored, cast to int, so a second
        /// call for the same response returns false.
        /// </summary>
        bool IsMultiplierChanged(BonusLevelResponse response)
        {
            if (_multiplier == response.multiplayer) return false;
            _multiplier = (int)response.multiplayer;
            return true;
        }

        RoundMessage GetMultiplierMessage(BonusLevelResponse response)
        {
            var multiplierMessage = new RoundMessage(MessageResult.Multiplier);
            multiplierMessage.SetValue(MultiplierKey, response.multiplayer);
            // Where returns a deferred query over the response, so the not-selected indexes are
            // computed when the message is read.
            multiplierMessage.SetValue(NotSelectedItemsKey, Enumerable.Range(0, MaxPicks).Where(i => !response.userChoices.Contains(i)));
            multiplierMessage.SetValue(ElementIdKey, _step < MaxStepToMovingMultiplierPanel ? (_lastIngredientId + ".bun") : BunMultiplierId);
            return multiplierMessage;
        }
        #endregion

	    /// <summary>
	    /// Cooking starts on the first response with a positive amount. GameOver marks the burger
	    /// cooked, and both changes can happen on the same response.
	    /// </summary>
	    IEnumerable<IMessageCore> UpdateCookingState(BonusLevelResponse response, SelectionEventArgs selectionArgs)
	    {
	        if (_burgerState == BurgerState.WaitCooking && response.amount > 0)
	        {
	            _burgerState = BurgerState.Cooking;
	            var startMessage = new RoundMessage(MessageResult.ChangeRespinState)
	            {
	                Result = MessageResult.BonusStarted,
                    SelectionArgs = selectionArgs
	            };
	            startMessage.SetValue(SelectedItemsKey, response.userChoices);
	            yield return startMessage;
	        }

	        if (response.GetBonusState() == BonusState.GameOver)
	            _burgerState = BurgerState.Cooked;
        }

        public IRoundMessage StartPickAnimation(string eventId = DelayStatePattern)
        {
            var pickMessage = new RoundMessage(MessageResult.ChangeRespinState);
            pickMessage.SetValue(EventIdKey, string.Format(eventId, GetPickStep()));
            pickMessage.SetValue(TargetHolderKey, _lastHolder);
            return pickMessage;
        }

	    /// <summary>
	    /// Counts a whole bacon pick as one step by removing the extra slices, then buckets the
	    /// result: under 3 gives 2, under 5 gives 5, otherwise 8. Example: _step 4 with 3 bacon
	    /// slices gives 4 − 2 = 2, so delay_2.
	    /// </summary>
	    int GetPickStep()
	    {
	        var step = _step - (_winBaconsCount > 0 ? _winBaconsCount - 1 : 0);
	        return step < 3 ? 2 : (step < 5 ? 5 : 8);
	    }

	    /// <summary>
	    /// Multipliers 2 and 3 have stamps; any other value gets the default state.
	    /// </summary>
	    public static string GetStampState(BonusLevelResponse response)
	    {
	        switch (response.multiplayer)
	        {
	            case 2:
	                return "double";
	            case 3:
	                return "triple";
	            default:
	                return DefaultState; // no stamp
	        }
	    }


        /// <summary>
        /// The checks run in priority order and the first match names the burger. For example, two
        /// beef and three cheeses give a beef name, because beef is checked first. An empty list
        /// passes All and also returns bun. Names from a group are chosen at random on each call.
        /// </summary>
        public string GetBurgerState(BonusLevelResponse response)
        {
            var ingredients = GetBurgerIngredients(response);
	        if (ingredients.All(i => i == Bun)) return "bun";
	        if (ingredients.Count > MinFullLoadedBurgerIngredientsCount) return "fully_loaded";
	        if (ingredients.Count(i => BEEF.Contains(i)) > 1) return GetRandomItem(new [] {"big_beefu", "beefalicious", "cowlossal"});
	        if (_winBaconsCount == MaxBacons) return "6_degrees";
	        if (ingredients.Count(i => CHEESES.Contains(i)) > 2) return GetRandomItem(new [] {"cheesy_does", "take_cheesy"});
	        if (ingredients.Contains(Chicken) && BEEF.All(b => !ingredients.Contains(b)))
	            return "chickenator";
	        if (ingredients.Contains(Chili) && !ingredients.Contains(Chicken) && BEEF.All(b => !ingredients.Contains(b)))
	            return GetRandomItem(new[] {"el_diablo", "blazin"});
	        if (ingredients.Count(i => VEGETABLES.Contains(i)) > 1 && !ingredients.Contains(Chicken) && !ingredients.Contains(Bacon) && !ingredients.Contains(Chili) && BEEF.All(b => !ingredients.Contains(b)))
	            return GetRandomItem(new[] {"veggie", "very_veggie", "veggielicious"});
	        if (ingredients.Count > BunBurgerBunsCount + 1) return GetRandomItem(new [] {"yommy_monster", "big_bun", "big_boy"});
	        return GetRandomItem(new [] {"mini_bun", "petite"});
	    }

        /// <summary>
        /// Drops everything picked before the first bun; with no bun the list is empty.
        /// </summary>
        static List<int> GetBurgerIngredients(BonusLevelResponse response)
        {
            return response.additionalIcons.SkipWhile(i => i != Bun).ToList();
        }

        static string GetRandomItem(string[] items)
	    {
	        return items[_rnd.Next(items.Length)];
	    }
	    #endregion
		#endregion
	}
}
