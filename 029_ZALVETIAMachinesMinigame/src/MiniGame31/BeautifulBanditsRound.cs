/*
 * Runs one pick round: each pick either flies a coin up a ladder of step items or flies a star to
 * a placeholder and advances a row of fail states, and reaching the last step makes the round won.
 * Create collects the numbered step and blink objects and writes their amounts from the response
 * values. StartSelectedAnimation builds the win or lose actions through AddActionToQueue and hands
 * them to the shared animation queue, then queues the finish scene once the minigame ends.
 * winIndex and failIndex are the shared counters that pick which step or fail state runs next.
 * Restore replays saved picks through the same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Sound;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Evtero.Xml;
using EventHandler = System.EventHandler;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using Evtero;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Resource.Scene.V2;
using Evtero.Actions;
using ZALVETIA.Machines;

namespace ZALVETIA.Machines.Minigame.MiniGame31
{
    public class BeautifulBanditsRound : Round
    {
        private const float FlyActionDuration = 300;
        private const int MaxFailCount = 3;
        /// <summary>
        /// Step items "stepItem0", "stepItem1", … in id order; the count of this list is the number
        /// of wins needed to win the round.
        /// </summary>
        private List<SceneObject> winStepObjects = new List<SceneObject>(16);
        private List<SceneObject> blinkingObjects = new List<SceneObject>(16);
        /// <summary>
        /// Starts at 1 because fail states are named "girl1" upwards; after three fails the round
        /// stops taking touches.
        /// </summary>
        private int failIndex = 1;
        /// <summary>
        /// Zero-based index of the next step to light; it also indexes the step amount list during
        /// Restore.
        /// </summary>
        private int winIndex = 0;
        private SceneObject coin;
        private SceneObject star;
        private SceneObject starPlaceholder;
        SceneObject winnerScene;
        private readonly string winnerScenePath;

        public BeautifulBanditsRound(SlotsGame game, string path, XmlNode config, string winnerScenePath) : base(game, path, config, 1)
        {
            this.winnerScenePath = winnerScenePath;
            IsWon = false;
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            // Both lists depend on the scene ids being numbered from 0 without gaps, and
            // SetWinTexts needs winStepObjects filled first.
            winStepObjects.AddRange(FillObjects("stepItem{0}"));
            blinkingObjects.AddRange(FillObjects("item_blink{0}"));
            SetWinTexts(response);
            coin = Scene.FindById<SceneObject>("coin");
            star = Scene.FindById<SceneObject>("star");
            starPlaceholder = Scene.FindById<SceneObject>("starPlaceholder");
        }

        /// <summary>
        /// Looks up ids built from the pattern with 0, 1, 2, … and stops at the first id that is
        /// not found, so a missing "stepItem2" hides "stepItem3" and later ones. A pattern whose id
        /// 0 is missing gives an empty list.
        /// </summary>
        private IEnumerable<SceneObject> FillObjects(string pattern)
        {
            var list = new List<SceneObject>(16);
            var index = 0;
            SceneObject sceneObject;
            do
            {
                sceneObject = Scene.FindById<SceneObject>(String.Format(pattern, index));
                if (sceneObject != null)
                {
                    list.Add(sceneObject);
                }
                index++;
            } while (sceneObject != null);
            return list;
        }

        private void SetWinTexts(BonusLevelResponse response)
        {
            // The list of step amounts drops one value, so it needs at least one more value than
            // there are steps; otherwise the texts keep their scene defaults.
            if (response == null || response.values == null || response.values.Count - 1 < winStepObjects.Count)
            {
                return;
            }

            // Example: values {200, 0, 50, 100} with three steps sort to {0, 50, 100, 200};
            // dropping 0 labels the steps 50, 100 and 200 from the bottom up.
            var stepAmountList = GetStepAmountList(response);
            for (int i = 0; i < winStepObjects.Count; i++)
            {
                var dimTextValue = winStepObjects[i].FindById<BitmapTextSceneObject>("dimTextValue");
                if (dimTextValue != null)
                {
                    dimTextValue.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(stepAmountList[i]);
                }
            }
        }

        /// <summary>
        /// Sorts a copy ascending and drops the smallest value, so the response list is left
        /// unchanged; the values must be non-null and non-empty.
        /// </summary>
        private List<int> GetStepAmountList(BonusLevelResponse response)
        {
            var stepAmountList = new List<int>(response.values);
            stepAmountList.Sort();
            stepAmountList.RemoveAt(0);
            return stepAmountList;
        }

        protected override void OnRoundItemSelected(int selection = -1)
        {
            PlaySound("item_click");
            base.OnRoundItemSelected(selection);
        }

        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
            // Equivalent to "not restored, or restored with no saved pick outcomes": only a
            // restore with saved picks skips the intro and enables touch at once.
            if (!startParams.IsRestored || (startParams.IsRestored && response.additionalIcons == null))
            {
                PopupRound.ShowIntroScene();
            }
            else
            {
                SetRoundTouchable(true);
            }
        }

        protected override void AfterCloseStartPopup(object sender, EventArgs eventArgs)
        {
            // Executor context 2 holds the actions run when the start popup closes; contexts 0 and
            // 1 are the win and lose animations.
            m_executorStates.Execute(Scene, m_configReader.executorContexts[2].MethodName, null,
                m_configReader.executorContexts[2].RuntimeActions);
            SoundManager.Stop("start_bonus_song");
            PlaySound("bg_music");
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // The picked item's blink object shares its index with the selection, so stopping it
            // relies on both lists using the same numbering.
            StopBlinking(selection);
            var lastAction = AddActionToQueue(selection, response);
            // The finish animation is queued behind this pick's actions, so it runs only after the
            // last pick's animation has played.
            if (!isMinigameFinished || lastAction == null)
            {
                return;
            }
            m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selection, response));
        }

        private void StopBlinking(int selection)
        {
            if (selection < 0 || selection >= blinkingObjects.Count || blinkingObjects[selection] == null)
            {
                return;
            }
            var step = blinkingObjects[selection].StateMachine;
            // Only switches when the first active state is "blinking"; an object already in
            // another state is left alone.
            if (step != null && step.GetActiveStates() != null && step.GetActiveStates().Any() && step.GetActiveStates()[0].Id.Equals("blinking"))
            {
                var notBlinkState = step.FindStateById("not_blinking");
                if (notBlinkState != null)
                {
                    step.SendEvent(new ParamEvent<string>(notBlinkState.Id));
                }
            }
        }

        /// <summary>
        /// Returns the action that marks the end of this pick's animation: the step's "win" enter
        /// action on a win or the fail state's enter action on a loss. A pick counts as a win only
        /// when amount and the first value are both positive.
        /// </summary>
        private AbstractIntervalAction AddActionToQueue(int selection, BonusLevelResponse response)
        {
            AbstractIntervalAction lastAction;
            if (response.amount > 0
                && response.values != null
                && response.values.Count > 0
                && response.values[0] > 0)
            {
                // The index is copied before the counter moves so the closures below use this
                // pick's step even if more picks are queued first.
                var index = winIndex;
                winIndex++;
                // The round is marked won as soon as the last step is reached, before any
                // animation runs; StartFinishAntimation reads this flag.
                if (winIndex == winStepObjects.Count)
                {
                    IsWon = true;
                }

                lastAction =
                    Scene.FindById<SceneObject>(GetCurrentWinStepId(index))
                        .StateMachine.FindStateById("win")
                        .EnterAction;
                // Fires once when the step's win state begins, so the step sound lines up with the
                // step lighting rather than with the click.
                EventUtils.SubscribeFireOnceEvent(a => lastAction.Beginning += a,
                    a => lastAction.Beginning -= a,
                    () =>
                    {
                        PlayStepSound(index);
                    });
                m_queueAnimationManager.AddToQueue(() =>
                {
                    StartWinAnimation(selection, response.amount, index);
                    PlayCoinSound();
                }, lastAction);
            }
            else
            {
                var index = failIndex;
                failIndex++;
                lastAction =
                    Scene.FindById<SceneObject>("girls")
                        .StateMachine.FindStateById(GetCurrentFailStepId(index))
                        .EnterAction;
                EventUtils.SubscribeFireOnceEvent(a => lastAction.Done += a,
                    a => lastAction.Done -= a,
                    () =>
                    {
                        PlaySound("jail");
                    });
                // A zero-length action wrapped in an activator gives the queue something to wait
                // on; StartLoseAnimation starts it when the lose executor finishes, which releases
                // the queue.
                var endIntervalAction = new EmptyIntervalAction(0);
                var actvr = new ActionActivator(m_game.FramePulse, endIntervalAction);
                m_queueAnimationManager.AddToQueue(() =>
                {
                    StartLoseAnimation(selection, index, actvr);
                    PlayStarSound();
                }, actvr.Action);
            }
            return lastAction;
        }

        private string GetCurrentWinStepId(int index)
        {
            return "stepItem" + index;
        }

        private string GetCurrentFailStepId(int index)
        {
            return "girl" + index;
        }

        /// <summary>
        /// Builds the win parameters from executor context 0, swaps in the item-specific win text
        /// and the amount, then installs a coin flight from the picked item to the reached step
        /// before running the executor.
        /// </summary>
        protected void StartWinAnimation(int selection, double amount, int stepIndex)
        {
            if (IsDestroyed || m_items == null || m_items.Count == 0)
            {
                return;
            }

            var parameters = m_configReader.executorContexts[0].GetParameters(stepIndex, amount);
            // The context's win pattern is formatted with the selection, e.g. a pattern with "{0}"
            // and selection 4 targets item 4.
            parameters[0] = String.Format(m_configReader.executorContexts[0][0].Win, selection);
            parameters[1] = StringFormater.StringSeparatedByCommaFromNumber(amount);

            var  coinAction = CreateCoinAction(m_items[selection].Container as SceneObject, winStepObjects[stepIndex]);

            AppendFlyingAnimation(0, "flying_coin", coinAction);
            // For step 0 the previous index is -1 and is skipped; otherwise the step below moves
            // to "after_win" once the coin lands.
            SetPreviousItemFinishState(stepIndex - 1, coinAction);

            m_executorStates.Execute(Scene, m_configReader.executorContexts[0].MethodName, parameters,
                m_configReader.executorContexts[0].RuntimeActions);
        }

        /// <summary>
        /// Subscribes once to the given action's Done, so the state change waits for that action
        /// rather than happening straight away.
        /// </summary>
        private void SetPreviousItemFinishState(int stepIndex, AbstractIntervalAction actionToSubscribeTo)
        {
            if (stepIndex < 0 || stepIndex >= winStepObjects.Count)
            {
                return;
            }
            var afterWinState = winStepObjects[stepIndex].StateMachine.FindStateById("after_win");
            if (afterWinState != null)
            {
                EventUtils.SubscribeFireOnceEvent(a => actionToSubscribeTo.Done += a,
                    a => actionToSubscribeTo.Done -= a,
                    () =>
                    {
                        winStepObjects[stepIndex].StateMachine.SendEvent(new ParamEvent<string>(afterWinState.Id));
                    });
            }
        }

        protected void StartLoseAnimation(int selection, int failingIndex, ActionActivator actvr)
        {
            if (IsDestroyed || m_items == null || m_items.Count == 0)
            {
                return;
            }

            // Context 1 drives the lose animation; its second parameter is replaced with the lose
            // pattern formatted with the fail number, e.g. 2 for "girl2".
            var parameters = m_configReader.executorContexts[1].GetParameters(selection, 0);
            parameters[1] = string.Format(m_configReader.executorContexts[1][1].Lose, failingIndex);

            var flyingAction = CreateStarAction(m_items[selection].Container as SceneObject, starPlaceholder);

            AppendFlyingAnimation(1, "flying_star", flyingAction);

            // Subscribed before Execute so an executor that ends at once is still caught; it
            // detaches itself once the activator's action begins, so later executions do not start
            // it again.
            EventHandler<ExecuteArgs> executorDoneDelegate = (a, b) => actvr.Start();
            EventUtils.SubscribeFireOnceEvent(a => actvr.Action.Beginning += a,
                a => actvr.Action.Beginning -= a,
                () =>
                {
                    m_executorStates.OnExecuteEnded -= executorDoneDelegate;
                });
            m_executorStates.OnExecuteEnded += executorDoneDelegate;
            m_executorStates.Execute(Scene, m_configReader.executorContexts[1].MethodName, parameters,
                m_configReader.executorContexts[1].RuntimeActions);
            // The third fail ends the round, so the remaining items stop taking touches here.
            if (failingIndex == MaxFailCount)
            {
                SetRoundTouchable(false);
            }
        }

        /// <summary>
        /// Adds the flight action under its key or overwrites the one stored by an earlier pick, so
        /// each execution uses the action just built for this pick.
        /// </summary>
        private void AppendFlyingAnimation(int contextIndex, string flyingAmination,
            AbstractAction abstractIntervalAction)
        {
            if (!m_configReader.executorContexts[contextIndex].RuntimeActions.ContainsKey(flyingAmination))
            {
                m_configReader.executorContexts[contextIndex].RuntimeActions.Add(flyingAmination, abstractIntervalAction);
                return;
            }
            m_configReader.executorContexts[contextIndex].RuntimeActions[flyingAmination] = abstractIntervalAction;
        }

        /// <summary>
        /// A single shared coin object is moved along a linear path; it is snapped to the start and
        /// shown on Beginning and hidden on Done, so only one coin flight shows at a time.
        /// </summary>
        private AbstractIntervalAction CreateCoinAction(SceneObject from, SceneObject to)
        {
            var flyAction = new InterpolateIntervalAction<Vector2D>().WithParameters(FlyActionDuration,
                from.TransformModel.Position, to.TransformModel.Position, Vector2D.LinearInterpolation);
            flyAction.ValueChange += v => coin.TransformModel.Position = v;

            EventUtils.SubscribeFireOnceEvent(a => flyAction.Beginning += a,
                a => flyAction.Beginning -= a,
                () =>
                {
                    coin.TransformModel.Position = from.TransformModel.Position;
                    coin.Visible = true;
                });

            EventUtils.SubscribeFireOnceEvent(a => flyAction.Done += a,
                a => flyAction.Done -= a,
                () =>
                {
                    coin.Visible = false;
                });

            return flyAction;
        }

        private AbstractIntervalAction CreateStarAction(SceneObject from, SceneObject to)
        {
            // Example: item 80×80, placeholder 40×40 with scale (0.5, 0.5), star 20×20: start
            // scale is (2, 2) and end scale is (40/20, 40/20)×0.5 = (1, 1). Move and scale run in
            // parallel over the same duration.
            var startScale = new Vector2D(from.Size.Width/(float)to.Size.Width, from.Size.Height/(float)to.Size.Height);
            var endScale = new Vector2D(to.Size.Width/(float)star.Size.Width, to.Size.Height/(float)star.Size.Height)*to.TransformModel.Scale;
            var moveAction = new InterpolateIntervalAction<Vector2D>().WithParameters(FlyActionDuration,
                from.TransformModel.Position, to.TransformModel.Position, Vector2D.LinearInterpolation);
            var scaleAction = new InterpolateIntervalAction<Vector2D>().WithParameters(FlyActionDuration,
                startScale, endScale, Vector2D.LinearInterpolation);
            scaleAction.ValueChange += v => star.TransformModel.Scale = v;
            moveAction.ValueChange += v => star.TransformModel.Position = v;
            var flyAction = new ParallelInterval(moveAction, scaleAction);
            EventUtils.SubscribeFireOnceEvent(a => flyAction.Beginning += a,
                a => flyAction.Beginning -= a,
                () =>
                {
                    // Position and scale are reset on Beginning because the star keeps its last
                    // values after an earlier flight.
                    star.TransformModel.Position = from.TransformModel.Position;
                    star.TransformModel.Scale = startScale;
                    star.Visible = true;
                });

            EventUtils.SubscribeFireOnceEvent(a => flyAction.Done += a,
                a => flyAction.Done -= a,
                () =>
                {
                    star.Visible = false;
                });

            return flyAction;
        }

        /// <summary>
        /// A won round shows the winner overlay; otherwise the items not picked are shown dimmed.
        /// The completion event is raised straight away and does not wait for the overlay to be
        /// removed.
        /// </summary>
        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            if (IsWon)
            {
                ShowWinnerCoinsScene();
            }
            else
            {
                ShowNonSelectedItemsAsDimmed(response, "up", "dimmed_coin", "dimmed_sheriff");
            }
            OnFinishAnimationCompleted();
        }

        private void ShowWinnerCoinsScene()
        {
            winnerScene = BuildWinnerScene();
            // The overlay becomes a child of the round scene, so it is shifted left by the scene's
            // own X offset.
            winnerScene.TransformModel.Position -= new Vector2D(Scene.GetTransformModel().Position.X, 0);
            Scene.AddChild(winnerScene);
            PlaySound("winner");
            // Drives a 3000 ms empty action on the game's frame pulse and removes the overlay when
            // it is done.
            var actionToRemove = new EmptyIntervalAction(0) { DurationInMilliseconds = 3000 };
            EventUtils.SubscribeFireOnceEvent(a => actionToRemove.Done += a,
                a => actionToRemove.Done -= a,
                () =>
                {
                    Scene.RemoveChild(winnerScene);
                });
            var actionActivator = new ActionActivator(m_game.FramePulse, actionToRemove);
            actionActivator.Start();
        }

        private SceneObject BuildWinnerScene()
        {
            var sceneBuilderV2 = new SceneBuilder(m_game, m_contentManager);
            var sceneResource = m_contentManager.Load<SceneResource>(winnerScenePath);
            var newSceneObject = sceneBuilderV2.BuildSceneObject<SceneObject>("root", sceneResource);
            newSceneObject.Initialize();
            // The built scene is wrapped in a container with the highest draw order so it is drawn
            // above the other children of the round scene.
            var resultScene = new SceneObject(Game) {DrawOrder = int.MaxValue};
            resultScene.AddChild(newSceneObject);
            return resultScene;
        }

        /// <summary>
        /// Replays saved picks: icons holds the picked item indices and additionalIcons the
        /// matching outcome values. Each pick gets a one-value response whose amount is the amount
        /// of the next step, so it takes the win branch only when its outcome is positive.
        /// </summary>
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            if (mBonusStartGameMessage.additionalIcons == null || mBonusStartGameMessage.icons == null)
            {
                return;
            }

            // Touch stays off while the replay runs and comes back only for items not already
            // picked, once the last replayed action is done.
            SetRoundTouchable(false);
            var list = GetStepAmountList(mBonusStartGameMessage);
            AbstractIntervalAction abstractIntervalAction = null;
            // Recorded before the replay so SetNonSelectedItemsTouchable leaves the restored picks
            // disabled.
            m_selectedItemIndexes.AddRange(mBonusStartGameMessage.icons.Select(x => (int)x));
            for (var i = 0; i < mBonusStartGameMessage.icons.Count; i++)
            {
                var tempMessage = new BonusLevelResponse
                {
                    amount = list[winIndex],
                    values = new List<int>(1) { (int)mBonusStartGameMessage.additionalIcons[i] }
                };
                abstractIntervalAction = AddActionToQueue((int)mBonusStartGameMessage.icons[i], tempMessage);
            }
            if (abstractIntervalAction != null)
            {
                EventUtils.SubscribeFireOnceEvent(a => abstractIntervalAction.Done += a,
                    a => abstractIntervalAction.Done -= a,
                    SetNonSelectedItemsTouchable);
            }
        }

        private void SetNonSelectedItemsTouchable()
        {
            // Filters by position in m_items, so item indices and the stored selections must use
            // the same numbering.
            foreach (var item in m_items.Where((p, index) => !m_selectedItemIndexes.Contains(index)).ToArray())
            {
                item.IsTouchable = true;
            }
        }

        private void PlaySound(string name)
        {
            if (SoundManager != null)
            {
                SoundManager.Play(name);
            }
        }

        private void PlayStepSound(int index)
        {
            // Only the steps with zero-based index 3 and 6 get the extra sound.
            if (index == 3 || index == 6)
            {
                PlaySound("step_point");
            }
        }

        private void PlayCoinSound()
        {
            PlayItemSelectedSound("item_win");
        }

        private void PlayStarSound()
        {
            PlayItemSelectedSound("item_lose");
        }

        /// <summary>
        /// Stops the sound before playing it, so a fast second pick restarts the sound rather than
        /// overlapping it.
        /// </summary>
        private void PlayItemSelectedSound(string name)
        {
            if (SoundManager == null)
            {
                return;
            }
            SoundManager.Stop(name);
            SoundManager.Play(name);
        }
    }
}
