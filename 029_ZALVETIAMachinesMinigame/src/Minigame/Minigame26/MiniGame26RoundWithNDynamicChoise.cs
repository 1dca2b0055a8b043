/*
 * Runs the pick round. A fixed number of items each play a moving animation, started one at a time
 * every two seconds of game time, and the player taps items as they pass. Each tap pauses the
 * item, queues it and raises RoundItemSelected with a running index. When the result for a pick
 * arrives, StartSelectedAnimation dequeues the oldest picked item, and ShowResult attaches a
 * result scene showing the won value. Picks are counted twice: FakePicksAvailable falls on taps
 * and ends input, while m_picksAvailable falls as results are shown and ends the round when the
 * last result's state is entered. On restore, values already won are replayed onto items as they
 * are displayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Xml;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.Minigame.Minigame26
{
    public class MiniGame26RoundWithNDynamicChoise : RoundWithNCoice
    {
        /// <summary>
        /// Game time in seconds when an item was last started; the frame handler starts the next
        /// one once more than two seconds have passed.
        /// </summary>
        private double m_currentTime;
        /// <summary>
        /// Index of the next item to start, wrapped back to 0 after the last item.
        /// </summary>
        private int m_indexNeedToDisplayItem;
        private readonly int m_itemsCount;
        /// <summary>
        /// Read from the round config: the id of the child object that holds a result scene, and
        /// the state that items are sent to once picked or once input ends.
        /// </summary>
        private readonly string PLACEHOLDER_RESULT;
        private readonly string AdditionalStateName;
        /// <summary>
        /// Running win total written to the win text whenever a result state is entered.
        /// </summary>
        private double m_amount;
        public int SelectedIndex { get; private set; }

        /// <summary>
        /// Set when the last pick is used, which stops the frame handler from starting more items.
        /// </summary>
        private bool m_isRoundFinished;
        /// <summary>
        /// True while a restored round is still replaying saved values; items started meanwhile are
        /// not made touchable.
        /// </summary>
        private bool m_isNeedShowPrevSelectedItems;

        /// <summary>
        /// One result scene per item, at the same index as the item in m_items.
        /// </summary>
        private readonly List<RoundItem> m_resultItems = new List<RoundItem>();

        /// <summary>
        /// Picked items waiting for their result, in tap order, so each response is paired with the
        /// oldest unanswered pick.
        /// </summary>
        private readonly Queue<RoundItem> m_queue = new Queue<RoundItem>();

        /// <summary>
        /// Saved values from a restored response, shown one per displayed item in first-in,
        /// first-out order.
        /// </summary>
        private readonly List<int> m_valuesNeedToShow = new List<int>();

        /// <summary>
        /// Index of the item whose result was shown last; only its result completes the round.
        /// </summary>
        private int m_lastShowItemIndex = -1;

        private readonly string SCENE_RESOURCES_BUTTON;
        private readonly string SCENE_RESOURCES_RESULT;

        public MiniGame26RoundWithNDynamicChoise(Slots.Common.SlotsGame game, string path, string dynamicItemResources,
        string alternativeDynamicItemresource, XmlNode config, int n, int itemsCount, int roundId = 1)
            : base(game, path, config, n, roundId)
        {
            m_itemsCount = itemsCount;

            SCENE_RESOURCES_BUTTON = dynamicItemResources;
            SCENE_RESOURCES_RESULT = alternativeDynamicItemresource;

            // Only item elements named placeholderResult and additionalStateName are read and
            // others are ignored; with no config, both strings stay null.
            if (config != null)
            {
                foreach (var configElement in config.Elements())
                {
                    if (configElement.Name == "item")
                    {
                        switch (configElement.Attribute("name"))
                        {
                            case "placeholderResult":
                                PLACEHOLDER_RESULT = configElement.Attribute("value");
                                break;
                            case "additionalStateName":
                                AdditionalStateName = configElement.Attribute("value");
                                break;
                        }
                    }
                }
            }
        }

        public override void Restore(Slots.Common.API.Model.Machine.BonusLevelResponse mBonusStartGameMessage)
        {
            // Queues the saved values for replay and continues the pick index after them, so with
            // three saved values the next tap reports index 3.
            foreach (int value in mBonusStartGameMessage.values)
            {
                m_valuesNeedToShow.Add(value);
            }

            SelectedIndex = mBonusStartGameMessage.values.Count;
        }

        protected override void ShowIntroScene(Slots.Common.Machines.MinigameStartParams startParams, Slots.Common.API.Model.Machine.BonusLevelResponse response)
        {
        }

        public override void StartSelectedAnimation(int selection, Slots.Common.API.Model.Machine.BonusLevelResponse response, bool isMinigameFinished = false)
        {
            m_amount = response.amount;
            var ri = m_queue.Dequeue();
            ShowResult(response.levelAmount, ri);
        }

        private void ShowResult(double levelAmount, RoundItem ri)
        {
            if (IsDestroyed) return;
            // Results map to items by index, so the item's position in m_items selects its result
            // scene.
            int selectedIndex = m_items.IndexOf(ri);
            ri.IsTouchable = false;
            m_lastShowItemIndex = selectedIndex;

            var resultItem = m_resultItems[selectedIndex];
            resultItem.NumberText = levelAmount;
            // The result scene is attached inside the item's placeholder, so it moves with the
            // item.
            ri.Container.FindById<SceneObject>(PLACEHOLDER_RESULT).AddChild(resultItem.Container);

            DecrementPicks();

            // A win state is chosen at random from the configured ones and played with its
            // matching sound.
            var indexWinState = StaticRandom.Instance.Next(0, m_configReader.WinStates.Count);

            var stateKeyToSet = m_configReader.WinStates[indexWinState].StateKey;

            var currItem = m_items[selectedIndex];
            ((PausedAction)currItem.Container.GetStateMachine().GetActiveStates()[0].EnterAction).IsPaused = false;
            currItem.SetState(AdditionalStateName);

            resultItem.OnStateEntered += ResultItemStateEntered;
            resultItem.SetState(stateKeyToSet);
            SoundManager.Play(m_configReader.WinStates[indexWinState].Sound, false,false);
            
            //Если концовка раунда уже была показана, и в конце остались опять предыдущие выборы, то просто сделать их доступными для игрока
            if (m_isNeedShowPrevSelectedItems && FakePicksAvailable > 0 && m_valuesNeedToShow.Count == 0)
            {
                foreach (var item in m_items)
                {
                    if (item.CurrentState == "up")
                    {
                        item.IsTouchable = true;
                    }
                }
                // Cleared once replay ends, so from then on DisplayCurrentItem makes each newly
                // started item touchable again.
                m_isNeedShowPrevSelectedItems = false;
            }
        }

        private void ResultItemStateEntered(object sender, EventArgs eventArgs)
        {
            if (IsDestroyed) { return; }
            // The text shows the running m_amount, not the value of this particular result.
            m_winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(m_amount);
            Utils.FixTextScale(m_winText);
            var currentResultRi = sender as RoundItem;
            currentResultRi.OnStateEntered -= ResultItemStateEntered;
            int selectedIndex = m_resultItems.IndexOf(currentResultRi);
            //Если все выборы сделаны, то начать финализацию
            if (m_picksAvailable == 0)
            {
                m_isRoundFinished = true;
                // Only the result of the most recently shown item completes the round, so the
                // completion is raised for just one result.
                if (m_lastShowItemIndex == selectedIndex)
                {
                    OnFinishAnimationCompleted();
                }
            }
        }

        public override void Create(IContentManager contentManager,
        Slots.Common.API.Model.Machine.BonusLevelResponse response, ISoundManager soundManager, Slots.Common.Machines.MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            var builder = new SceneBuilder(Game, m_contentManager);
            var dynamicItemResources = m_contentManager.Load<SceneResource>(SCENE_RESOURCES_BUTTON);
            var resultItemResources = m_contentManager.Load<SceneResource>(SCENE_RESOURCES_RESULT);

            for (int i = 0; i < m_itemsCount; i++)
            {
                var roundItem = CreateRoundItem(dynamicItemResources, builder, m_configReader.ItemPattern);

                // Items get the largest draw order value, int.MaxValue.
                roundItem.Container.DrawOrder = int.MaxValue;
                m_scene.AddChild(roundItem.Container);

                // Each item gets a matching result scene, built now but attached only when a
                // result is shown.
                var resultContainer = builder.BuildSceneObject<Evtero.Scene.V2.SceneObject>("root", resultItemResources);
                RoundItem item = new RoundItem(resultContainer, m_configReader.PrizeTextPattern);
                item.Container.GetTransformModel().Position = Vector2D.Zero;
                m_resultItems.Add(item);
            }

            if (startParams.IsRestored)
            {
                // On restore, FakePicksAvailable counts only the taps still left, while
                // m_picksAvailable also counts the saved values, because ShowResult decrements it
                // once for each replayed value as well.
                m_picksAvailable = response.failsCount;
                FakePicksAvailable = m_picksAvailable;
                if (response.values != null && response.values.Count > 0)
                {
                    m_picksAvailable += response.values.Count;
                    m_isNeedShowPrevSelectedItems = true;
                    m_amount = response.amount;

                    //Уменьшить сумму выигрыша на суммы выборов, которые не нужно показывать
                    foreach (var value in response.values)
                    {
                        // For example, an amount of 500 with saved values 100 and 50 starts the
                        // text at 350; DisplayCurrentItem adds each value back as it is replayed,
                        // ending at 500.
                        m_amount -= value;
                    }
                    m_winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(m_amount);
                    Utils.FixTextScale(m_winText);
                }
            }
            else
            {
                // A fresh round takes its pick count from the value behind the lobby choice: with
                // icons 3, 5, 8 and userSelection 1 there are 5 picks.
                m_picksAvailable = (int)response.icons[response.userSelection];
                FakePicksAvailable = m_picksAvailable;
            }

            SetPicksCounter(m_picksAvailable);

            m_scene.GetFramePulse().FramePulsate += GameOnBeforeUpdateFrame;
        }

        private void GameOnBeforeUpdateFrame(float gameTime)
        {
            if (IsDestroyed || m_isRoundFinished) return;
            // m_currentTime starts at 0, so the first item starts on the first frame after two
            // seconds of total game time, then one more every two seconds.
            if (m_game.TotalTime.TotalSeconds - m_currentTime > 2)
            {
                m_currentTime = m_game.TotalTime.TotalSeconds;
                if (m_indexNeedToDisplayItem > m_itemsCount - 1)
                {
                    m_indexNeedToDisplayItem = 0;
                }

                var currentItem = m_items[m_indexNeedToDisplayItem];

                DisplayCurrentItem(currentItem);
                m_indexNeedToDisplayItem++;
            }
        }

        private void DisplayCurrentItem(RoundItem currentItem)
        {
            // The first default state's key is a format string filled with the item index, giving
            // each item its own animation state.
            string stateKey = string.Format(m_configReader.DefaultStates.First().StateKey,
            m_items.IndexOf(currentItem));

            var state = currentItem.Container.GetStateMachine().FindStateById<AbstractState>(stateKey);
            
            // The state's enter action is wrapped so it can be paused on a tap and can block
            // touches while the item is off screen.
            state.EnterAction = new PausedAction(state.EnterAction, currentItem, Game);
            // Each time an item is started, the callback resets it: it clears any old result,
            // returns the item to up, and re-enters its animation state through default.
            var wrapper = new RoundItemActionWrapper(() =>
            {
                if(IsDestroyed) { return; }
                
                // During a restore replay, new items are not made touchable; ShowResult enables
                // the up items once replay ends.
                if(!m_isNeedShowPrevSelectedItems) currentItem.IsTouchable = true;
                currentItem.Container.FindById<SceneObject>(PLACEHOLDER_RESULT).RemoveAllChildren();
                currentItem.SetState("up");
                currentItem.Container.GetStateMachine().SendEvent(new ParamEvent<string>("default"));
                currentItem.Container.GetStateMachine().SendEvent(new ParamEvent<string>(state.Id));
            }, state.EnterAction);

            wrapper.Done += WrapperOnDone;
            wrapper.Run();

            // While saved values remain, each newly started item takes the next one, adds it back
            // to m_amount and shows it as a result.
            if (m_valuesNeedToShow.Count > 0)
            {
                int value = m_valuesNeedToShow[0];
                m_valuesNeedToShow.Remove(value);
                m_amount += value;
                ShowResult(value, currentItem);
            }
        }

        private void WrapperOnDone(object sender, EventArgs eventArgs)
        {
            (sender as RoundItemActionWrapper).Done -= WrapperOnDone;
        }

        /// <summary>
        /// Registers the item in m_items and listens for its taps; the name argument is passed to
        /// RoundItem together with the prize text pattern.
        /// </summary>
        private RoundItem CreateRoundItem(SceneResource sceneResource, SceneBuilder builder, string name)
        {
            var container = builder.BuildSceneObject<Evtero.Scene.V2.SceneObject>("root", sceneResource);
            container.Initialize();

            var roundItem = new RoundItem(container, m_configReader.PrizeTextPattern, name);
            m_items.Add(roundItem);
            roundItem.ItemSelected += DynamicItemSelected;

            return roundItem;
        }

        public override void Dispose()
        {
            // Detaches the frame and tap handlers before base teardown, so no item starts and no
            // pick is registered afterwards.
            m_scene.GetFramePulse().FramePulsate -= GameOnBeforeUpdateFrame;
            foreach (var ri in m_items)
            {
                ri.ItemSelected -= DynamicItemSelected;
            }
            base.Dispose();
        }

        private void DynamicItemSelected(object sender, TouchEventArgs e)
        {
            var currentRoundItem = sender as RoundItem;
            // The tapped item stops being touchable, and its animation pauses until its result is
            // shown.
            currentRoundItem.IsTouchable = false;
            ((PausedAction)currentRoundItem.Container.GetStateMachine().GetActiveStates()[0].EnterAction).IsPaused =
            true;
            // Only taps count against FakePicksAvailable; when it reaches 0, input ends and the
            // other items move to the additional state, but the round finishes only after the last
            // result is shown.
            if (--FakePicksAvailable == 0)
            {
                m_isRoundFinished = true;
                SetRoundTouchable(false);
                foreach (var item in m_items)
                {
                    if (!currentRoundItem.Equals(item))
                    {
                        item.SetState(AdditionalStateName);
                    }
                }
            }
            
            // The event fires with the index before it is incremented, so the first tap reports 0;
            // the item is then queued for StartSelectedAnimation.
            FireRoundItemSelected(SelectedIndex);
            m_queue.Enqueue(currentRoundItem);
            SelectedIndex++;
        }

        private void DecrementPicks()
        {
            // Counts results shown, not taps; ResultItemStateEntered ends the round when this
            // reaches 0.
            m_picksAvailable--;

            SetPicksCounter(m_picksAvailable);
        }

        /// <summary>
        /// Wraps an item's enter animation so it can be paused, and each frame sets the item's
        /// touchability from its screen position.
        /// </summary>
        private class PausedAction : ParallelInterval
        {
            public bool IsPaused;

            private readonly RoundItem m_currentItem;
            private readonly Slots.Common.SlotsGame m_game;

            public PausedAction(AbstractIntervalAction enterAction, RoundItem currentItem,
            Slots.Common.SlotsGame game)
                : base(enterAction)
            {
                m_currentItem = currentItem;
                m_game = game;
            }

            protected override bool Update(float elapsedtime, float lastupdatetime)
            {
                // A paused item skips the inner action's update and returns false.
                if(IsPaused) return false;
                float currPosX = m_currentItem.FirstButtonContainer.GetTransformModel().WorldTransform.Position.X;
                //Если окно за экраном визуально сделать его менее кликабельным
                if (currPosX < 0 ||
                    currPosX + m_currentItem.FirstButtonContainer.GetTouchableArea().Width >
                    Utils.CoordinateSystem.Width)
                {
                    // With a 1920-wide screen, a button at x 1850 that is 100 wide ends at 1950
                    // and is made untouchable.
                    m_currentItem.IsTouchable = false;
                }
                else if (m_currentItem.CurrentState == "up" && !m_currentItem.IsTouchable)
                {
                    // Only items in the up state are re-enabled, so picked items stay untouchable.
                    m_currentItem.IsTouchable = true;
                }
                return base.Update(elapsedtime, lastupdatetime);
            }
        }

        /// <summary>
        /// Runs a callback and raises Done when the given action finishes, or at once if there is
        /// no action.
        /// </summary>
        private class RoundItemActionWrapper
        {
            public event EventHandler Done;

            private readonly Action m_action;
            private readonly AbstractAction m_finalAction;

            public RoundItemActionWrapper(Action action, AbstractAction finalAction)
            {
                m_action = action;
                if (finalAction != null)
                {
                    m_finalAction = finalAction;
                }
            }

            private void FinalActionOnDone()
            {
                if (m_finalAction != null)
                {
                    m_finalAction.Done -= FinalActionOnDone;
                }
                Done?.Invoke(this, EventArgs.Empty);
            }

            public void Run()
            {
                if (m_finalAction != null)
                {
                    // Done is hooked before the callback runs, so an action that finishes during
                    // the callback is still reported.
                    m_finalAction.Done += FinalActionOnDone;
                }
                m_action();
                if (m_finalAction == null)
                {
                    FinalActionOnDone();
                }
            }
        }
    }
}
