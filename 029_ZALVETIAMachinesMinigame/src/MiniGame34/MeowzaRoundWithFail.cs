/*
 * Runs the pick round in which each pick either reveals a win value or sends a mouse flying from
 * the picked cat to the next fail slot, and locks the round once the allowed fails are used up.
 * Create reads the fail allowance into failCount: from the response's icons at userSelection on a
 * fresh start, or from the FAILS list at NUMBER_OF_ROOM on restore. StartLoseExecutor compares it
 * with failIndex, the running count of lose picks. Every pick, whether live through
 * StartSelectedAnimation or replayed through Restore, goes through AddToQueue, which chooses the
 * win or lose path and queues the animation. When the response marks the minigame finished, the
 * finish step waits for that pick's action, then dims the unpicked items and raises completion.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame34
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using ZALVETIA.Machines.Minigame.MiniGame24;
    using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
    using ZALVETIA.Machines.Sound;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Events;
    using Evtero.Ext.Utils;
    using Evtero.Scene.V2;
    using Evtero.Xml;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common;
    using Slots.Common.API.Model.Machine;
    using Slots.Common.Machines;

    /// <summary>
    /// Game round with fail icons
    /// </summary>
    internal class MeowzaRoundWithFail : Round
    {
        /// <summary>
        /// Length of both the move and the scale part of the mouse flight, passed to each
        /// interpolation.
        /// </summary>
        private const float FlyActionDuration = 600f;
        private const string TotalAmountTextName = "totalwin_txt";
        private const string MouseObjectName = "mouse";
        private const string FailsTextName = "fails_txt";
        private const string FailsContainerName = "fails";
        /// <summary>
        /// Key of the per-room list of allowed fails, read on restore together with the room index
        /// below.
        /// </summary>
        private const string FailAdditionalValueKey = "FAILS";
        private const string NumberOfRoomAdditionalValueKey = "NUMBER_OF_ROOM";
        private const string ItemWinStateName = "win";
        /// <summary>
        /// Filled with the item index, e.g. 4 gives "item4_placeholder", the point the mouse starts
        /// from.
        /// </summary>
        private const string CatPlaceholderPattern = "item{0}_placeholder";
        /// <summary>
        /// Filled with failCount and the fail index, e.g. 3 allowed fails and the second fail give
        /// "m3_1", so each fail allowance has its own set of landing slots.
        /// </summary>
        private const string MousePlaceholderPattern = "m{0}_{1}";
        private const string MouseAnimationName = "flying_mouse";
        private const string DefaultItemStateName = "up";
        private const string DimmedWinStateName = "dim";
        private const string DimmedLoseStateName = "dim_lose";

        /// <summary>
        /// Number of lose picks so far; each lose pick takes the current value as its slot index
        /// and then increments it.
        /// </summary>
        private int failIndex;

        /// <summary>
        /// The one mouse sprite reused for every flight; CreateMouseAction scales relative to its
        /// size, so Create must have found it first.
        /// </summary>
        private SceneObject mouse;
        /// <summary>
        /// Number of fails allowed in the chosen room. It stays 0 when SetCorrectFailState returns
        /// early (a fresh start whose icons do not reach the room picked).
        /// </summary>
        private int failCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeowzaRoundWithFail"/> class.
        /// </summary>
        /// <param name="game">Slots game instance</param>
        /// <param name="path">Path to round data</param>
        /// <param name="config">Round configuration</param>
        public MeowzaRoundWithFail(SlotsGame game, string path, XmlNode config)
            : base(game, path, config, 1, ConfigReaderType.Default)
        {
        }

        /// <summary>
        /// Formats failCount for the fails text independent of the device's locale.
        /// </summary>
        protected readonly CultureInfo DefaultCulture = CultureInfo.InvariantCulture;

        public override void Create(Evtero.Content.IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            // Runs after base.Create because it looks objects up in Scene.
            SetCorrectFailState(response, startParams);

            Scene.FindById<BitmapTextSceneObject>(TotalAmountTextName).TextRenderer.Text = "0";

            mouse = Scene.FindById<SceneObject>(MouseObjectName);
        }

        private void SetCorrectFailState(BonusLevelResponse response, MinigameStartParams startParams)
        {
            // I have not tested this in restore code flow, so I put this checks to be more secure
            // (they guard the fresh start's icons[userSelection]: a restore's icons are the picks made, its room in its additional values)
            if (!startParams.IsRestored && (response.icons == null ||
                response.icons.Count <= response.userSelection))
            {
                // Leaves failCount at 0, so the fail text and fail container states are not set
                // and no lose pick ever matches failCount - 1 to lock the round.
                return;
            }

            var failsText = Scene.FindById<BitmapTextSceneObject>(FailsTextName);
            // Example: on restore with FAILS [2, 3, 4] and NUMBER_OF_ROOM 1 this gives 3; on a
            // fresh start it is the icon value at the user's selection.
            failCount = (int)(!startParams.IsRestored 
                ? response.icons[(int)response.userSelection]
                : DetectRestoredSelectedValue(response));
            if (failsText != null)
            {
                failsText.TextRenderer.Text = failCount.ToString(this.DefaultCulture);
            }

            var failsSceneObject = Scene.FindById<SceneObject>(FailsContainerName);
            if (failsSceneObject == null || failsSceneObject.StateMachine == null)
            {
                return;
            }

            // Container states are named by count, e.g. 3 fails selects the state "3fails"; an
            // unknown count leaves the container as it is.
            var failObjectState = failsSceneObject.StateMachine.FindStateById(failCount + FailsContainerName);
            if (failObjectState == null)
            {
                return;
            }

            failsSceneObject.StateMachine.SendEvent(new ParamEvent<string>(failObjectState.Id));
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            // Without both lists there is nothing to replay, and the round is left as Create set
            // it.
            if (mBonusStartGameMessage.additionalIcons == null ||
                mBonusStartGameMessage.icons == null)
            {
                return;
            }

            // Touch stays off while the saved picks replay; SetNonSelectedItemsTouchable
            // re-enables the unpicked items after the last one.
            SetRoundTouchable(false);

            AbstractIntervalAction lastItemWinAction = null;

            // Recorded before replaying so SetNonSelectedItemsTouchable can skip exactly these
            // indexes.
            this.m_selectedItemIndexes.AddRange(mBonusStartGameMessage.icons.Select(x => (int)x));

            // Running total, so each replayed pick gets the cumulative win, e.g. values [50, 0,
            // 20] give amounts 50, 50 and 70, and the 0 pick takes the lose path because its own
            // value is not positive.
            var amount = 0;
            for (int i = 0; i < mBonusStartGameMessage.icons.Count; i++)
            {
                amount += mBonusStartGameMessage.additionalIcons[i];
                // A one-value response per pick mirrors what a live pick receives, so AddToQueue
                // picks win or lose the same way.
                var response = new BonusLevelResponse
                               {
                                   amount = amount,
                                   values = new List<int> { mBonusStartGameMessage.additionalIcons[i] }
                               };
                lastItemWinAction = AddToQueue((int)mBonusStartGameMessage.icons[i], response, false);
            }

            // Why do we subscribe on this event: because we shoud enable non-open items when restoration will be ended
            if (lastItemWinAction != null)
            {
                // Hooks only the last pick's action, because the queue plays picks in order and
                // its end marks the end of the replay.
                EventUtils.SubscribeFireOnceEvent(
                        (Action action) => lastItemWinAction.Done += action,
                        (Action action) => lastItemWinAction.Done -= action,
                        this.SetNonSelectedItemsTouchable);
            }
        }

        private void SetNonSelectedItemsTouchable()
        {
            // Uses the item index (not the item) to test against the recorded selections.
            var roundItems = this.m_items
                .Where((p, index) => !m_selectedItemIndexes.Contains(index))
                .ToArray();

            foreach (var item in roundItems)
            {
                item.IsTouchable = true;
            }
        }

        private int DetectRestoredSelectedValue(BonusLevelResponse response)
        {
            int failValue = 0;

            // The room index picks one entry of this list; any missing piece or an out-of-range
            // index yields 0.
            var failValues = response.GetAdditionalValueList<int>(FailAdditionalValueKey);
            if (response.additionalValues != null
                && failValues != null
                && response.additionalValues.ContainsKey(NumberOfRoomAdditionalValueKey))
            {
                var selectedIndex = Convert.ToInt32(response.additionalValues[NumberOfRoomAdditionalValueKey]);

                if (failValues.Count > selectedIndex && selectedIndex >= 0)
                {
                    failValue = Convert.ToInt32(failValues[selectedIndex]);
                }
            }

            return failValue;
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            this.AddToQueue(selection, response, isMinigameFinished);
        }

        private AbstractIntervalAction AddToQueue(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // Disabling the picked item is what later excludes it from the dimming in
            // ShowNonSelectedItemsAsDimmed.
            this.m_items[selection].Enable = false;

            AbstractIntervalAction lastAction;

            // A pick counts as a win only when the running amount and its own first value are both
            // positive; a null or empty values list takes the lose path.
            if ((response.amount > 0) && (response.values != null) && (response.values.Count > 0) &&
                (response.values[0] > 0))
            {
                lastAction = this.StartWinAnimation(selection, response, isMinigameFinished);
            }
            else
            {
                lastAction = this.StartLoseAnimation(selection, response, isMinigameFinished);
            }

            return lastAction;
        }

        private AbstractIntervalAction StartWinAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished)
        {
            // The returned action is the item's win state enter action, whose Done marks the end
            // of this pick for Restore and for the finish step.
            AbstractIntervalAction lastAction =
                Scene
                    .FindById<SceneObject>(string.Format(this.m_configReader.ItemPattern, selection)).StateMachine
                    .FindStateById(ItemWinStateName).EnterAction;

            if (isMinigameFinished)
            {
                // The finish animation is queued only after the win state action is done, so it
                // follows the pick's own animation.
                EventUtils.SubscribeFireOnceEvent(
                        (Action action) => lastAction.Done += action,
                        (Action action) => lastAction.Done -= action,
                        () => this.m_queueAnimationManager.AddToQueue(() => this.StartFinishAntimation(selection, response), null));
            }

            // Queued as instant; it is skipped when the round was destroyed before the queue
            // reached it.
            this.m_queueAnimationManager.AddToQueue(
                () =>
                {
                    if (this.IsDestroyed)
                    {
                        return;
                    }

                    ExecutorContext executorContext = this.m_configReader.executorContexts[0];
                    object[] parameters = executorContext.GetParameters(selection, response.values[0]);
                    // Replaces the fourth executor parameter with the cumulative amount formatted
                    // with thousands separators.
                    parameters[3] = response.amount.StringSeparatedByCommaFromNumber();
                    this.m_items[selection].NumberText = response.values[0];
                    this.m_executorStates.Execute(
                        this.Scene, executorContext.MethodName, parameters, executorContext.RuntimeActions);
                    this.SoundManager.Play("item_win");
                }, ActionType.Instant);

            return lastAction;
        }

        private AbstractIntervalAction StartLoseAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished)
        {
            // Captured before the increment so the queued closure keeps this pick's slot index,
            // e.g. the first lose pick gets 0 and the next 1.
            int currentFailIndex = this.failIndex;
            this.failIndex++;

            // Zero-length placeholder that the activator starts only when the lose executor ends,
            // so its Done marks the end of the lose sequence.
            var action = new EmptyIntervalAction(0);
            var actvr = new ActionActivator(this.m_game.FramePulse, action);

            if (isMinigameFinished)
            {
                EventUtils.SubscribeFireOnceEvent(
                        (Action a) => action.Done += a,
                        (Action a) => action.Done -= a,
                        () => this.m_queueAnimationManager.AddToQueue(() => this.StartFinishAntimation(selection, response), null));
            }

            // The placeholder action is handed to the queue with the callback, unlike the win
            // path's instant type.
            this.m_queueAnimationManager.AddToQueue(
                () =>
                {
                    this.StartLoseExecutor(selection, currentFailIndex, actvr);
                },
                action);

            return action;
        }

        private void StartLoseExecutor(int selection, int currentFailIndex, ActionActivator actvr)
        {
            if (this.IsDestroyed)
            {
                return;
            }

            // The last allowed fail locks the round, e.g. with 3 fails the pick with index 2
            // disables touch; with failCount 0 no index matches.
            if (currentFailIndex == this.failCount - 1)
            {
                this.SetRoundTouchable(false);
            }

            ExecutorContext executorContext = this.m_configReader.executorContexts[1];
            object[] parameters = executorContext.GetParameters(selection, 0);
            // The third parameter becomes the lose format from context 2 filled with the fail
            // index.
            parameters[2] = string.Format(executorContext[2].Lose, currentFailIndex);

            var catPlaceholder = this.Scene.FindById<SceneObject>(string.Format(CatPlaceholderPattern, selection));
            var mousePlaceholder = this.Scene.FindById<SceneObject>(string.Format(
                MousePlaceholderPattern, failCount, currentFailIndex));
            AbstractIntervalAction flyAction = this.CreateMouseAction(catPlaceholder, mousePlaceholder);

            // Stored in lose executor context 1 under the flying mouse key so the executor can run
            // this pick's flight.
            this.AppendFlyingAnimation(1, MouseAnimationName, flyAction);

            // Starting the activator on executor end is what lets the zero-length action finish
            // and the queue move on.
            EventHandler<ExecuteArgs> executorDoneDelegate = (a, b) => actvr.Start();
            EventUtils.SubscribeFireOnceEvent(
                    (Action a) => actvr.Action.Beginning += a,
                    (Action a) => actvr.Action.Beginning -= a,
                    () => this.m_executorStates.OnExecuteEnded -= executorDoneDelegate);

            // Subscribed before Execute so an end raised during Execute is still caught; the
            // fire-once handler above removes it as soon as the action begins, so later executor
            // ends do not restart it.
            this.m_executorStates.OnExecuteEnded += executorDoneDelegate;
            this.m_executorStates.Execute(
                this.Scene, executorContext.MethodName, parameters, executorContext.RuntimeActions);

            this.SoundManager.Play("item_lose");
        }

        private AbstractIntervalAction CreateMouseAction(SceneObject from, SceneObject to)
        {
            // Start scale makes the mouse match the cat placeholder's size, e.g. a 100x100
            // placeholder and a 50x50 mouse give (2, 2); the end scale also multiplies by the
            // slot's own scale, e.g. 40x40 at 0.5 gives (0.4, 0.4).
            Vector2D startScale = new Vector2D(from.Size.Width / (float)this.mouse.Size.Width, from.Size.Height / (float)this.mouse.Size.Height);
            Vector2D endScale = new Vector2D(to.Size.Width / (float)this.mouse.Size.Width, to.Size.Height / (float)this.mouse.Size.Height) * to.TransformModel.Scale;

            var moveAction = new InterpolateIntervalAction<Vector2D>().WithParameters(
                FlyActionDuration,
                from.TransformModel.Position,
                to.TransformModel.Position,
                Vector2D.LinearInterpolation);

            var scaleChangeAction = new InterpolateIntervalAction<Vector2D>().WithParameters(
                FlyActionDuration,
                startScale,
                endScale,
                Vector2D.LinearInterpolation);

            scaleChangeAction.ValueChange += v => this.mouse.TransformModel.Scale = v;
            moveAction.ValueChange += v => this.mouse.TransformModel.Position = v;

            ParallelInterval flyAction = new ParallelInterval(moveAction, scaleChangeAction);

            // At the start of the flight the mouse is snapped to the cat placeholder at its start
            // scale and made visible, so a previous flight's end pose never shows.
            EventUtils.SubscribeFireOnceEvent(
                    (Action a) => flyAction.Beginning += a,
                    (Action a) => flyAction.Beginning -= a,
                    () =>
                    {
                        this.mouse.TransformModel.Position = from.TransformModel.Position;
                        this.mouse.TransformModel.Scale = startScale;
                        this.mouse.Visible = true;
                    });

            // Hides the shared mouse once it lands, ready for the next lose pick.
            EventUtils.SubscribeFireOnceEvent(
                    (Action a) => flyAction.Done += a,
                    (Action a) => flyAction.Done -= a,
                    () => this.mouse.Visible = false);

            return flyAction;
        }

        private void AppendFlyingAnimation(int contextIndex, string flyingAmination, AbstractAction abstractIntervalAction)
        {
            // Adds or replaces, so each lose pick overwrites the previous pick's flight under the
            // same key.
            if (!this.m_configReader.executorContexts[contextIndex].RuntimeActions.ContainsKey(flyingAmination))
            {
                this.m_configReader.executorContexts[contextIndex].RuntimeActions.Add(flyingAmination, abstractIntervalAction);
            }
            else
            {
                this.m_configReader.executorContexts[contextIndex].RuntimeActions[flyingAmination] = abstractIntervalAction;
            }
        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            // Dimming is applied and completion is raised right away, without waiting for the
            // dimmed states to play.
            this.ShowNonSelectedItemsAsDimmed(response, DefaultItemStateName, DimmedWinStateName, DimmedLoseStateName);
            this.OnFinishAnimationCompleted();
        }

        protected override void ShowNonSelectedItemsAsDimmed(BonusLevelResponse response, string defaultStateName, string winStateName, string loseStateName)
        {
            // Without the full icon list the unpicked items keep their current state.
            if (response.zIcons == null)
            {
                return;
            }

            Icon[] icons = response.zIcons.Cast<Icon>().ToArray();

            for (int index = 0; index < this.m_items.Count; index++)
            {
                // Only items still enabled are dimmed, which are the ones AddToQueue never
                // disabled; zIcons are matched to items by index.
                if (this.m_items[index].Enable)
                {
                    this.m_items[index].NumberText = icons[index].value;
                    // Values of zero or less show the dimmed lose state, positive values the
                    // dimmed win state.
                    this.m_items[index].SetState(icons[index].value <= 0 ? loseStateName : winStateName);
                }
            }
        }
    }
}
