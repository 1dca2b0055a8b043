/*
 * Runs a pick round with a limit on failed picks. Wins move a paytable display forward and fails
 * move a fail-count display forward. Each result is queued on m_queueAnimationManager and waits
 * for the enter action of a state on the shared "after_pick" state machine. Create fills the
 * paytable texts and the fail limit, Restore replays earlier picks from a saved response, and
 * StartSelectedAnimation handles a live pick. When the game ends, ProcessFinishResponse dims the
 * unpicked items and hooks one of them, so OnOnStateEntered closes the round. Create must run
 * before Restore or StartSelectedAnimation, because it looks up m_itemStateMachine.
 */
using ReelsEngine.V2ToV3Migration;
using Evtero.Components;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class ConcreteRoundWithFail : RoundWithFail
    {
        /// <summary>
        /// State machine of the "after_pick" component, shared by all items. The queue waits on the
        /// enter actions of its win, lose and "default" states between steps.
        /// </summary>
        private BaseState m_itemStateMachine;
        /// <summary>
        /// Set when the first unpicked item in ProcessFinishResponse gets the OnOnStateEntered
        /// handler, so later dimmed items are not hooked as well.
        /// </summary>
        private bool m_isFinishSubscribed;
        /// <summary>
        /// Container found through m_paytableTextContainerPattern that holds the "win_&lt;i&gt;"
        /// texts.
        /// </summary>
        private GameComponent m_winTextObject;
        /// <summary>
        /// Number of successful picks, raised by ProcessSuccessResponse. It indexes PaytableStates
        /// and decides IsWon when the round finishes.
        /// </summary>
        private int countOfSuccess;

        public ConcreteRoundWithFail(SlotsGame game, string path, Evtero.Xml.XmlNode config) : base(game, path, config)
        {
        }

        protected override void OnRoundItemSelected(int selection = -1)
        {
            // The picked item is locked before the base class handles the selection, so it cannot
            // be tapped again while the pick is pending.
            GetItemByIndex(selection).IsTouchable = false;
            base.OnRoundItemSelected(selection);

            SoundManager.Play("itemClick");
        }

        public override void Create(Evtero.Content.IContentManager contentManager, BonusLevelResponse response, ZALVETIA.Machines.Sound.ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            // IsWon is set true only in ProcessFinishResponse, so each Create starts the round as
            // not won.
            IsWon = false;
            m_itemStateMachine = Scene.FindById<GameComponent>("after_pick").GetStateMachine();

            // The values are copied and then sorted ascending, so "win_0" shows the smallest
            // value. For example, values {500, 100, 250} give win_0=100, win_1=250 and win_2=500.
            var values = new List<int>();
            foreach (var value in response.values)
            {
                values.Add(value);
            }

            values.Sort();

            if (m_configReader.m_paytableTextContainerPattern != null)
            {
                m_winTextObject = Scene.FindById<GameComponent>(m_configReader.m_paytableTextContainerPattern);
                for (var i = 0; i < response.values.Count; ++i)
                {
                    // FindAllById returns every match, so each text object with id "win_<i>" in
                    // the container gets the same formatted value.
                    var bitmapTextSceneObjects = m_winTextObject.FindAllById<BitmapTextSceneObject>("win_" + (i));
                    foreach (var textSceneObject in bitmapTextSceneObjects)
                    {
                        textSceneObject.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(values[i]);
                    }
                }
            }

            SetPossibleFailCount();
        }

        private void SetPossibleFailCount()
        {
            // Shows MaxFailCount in "fails_text" when the scene has that object; otherwise nothing
            // is shown.
            var failCountTextScene = Scene.FindById<BitmapTextSceneObject>("fails_text");
            if (failCountTextScene != null)
            {
                failCountTextScene.TextRenderer.Text = MaxFailCount.ToString();
            }
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            // Restore does nothing unless the response carries additional values that include a
            // "FAILS" list.
            if (mBonusStartGameMessage.additionalValues == null || mBonusStartGameMessage.GetAdditionalValueList<int>("FAILS") == null)
                return;

            // NUMBER_OF_ROOM (0 when absent) selects this round's fail limit from FAILS. It also
            // picks the level state, so room 0 sends "lvl1".
            var selection = mBonusStartGameMessage.GetAdditionalValue("NUMBER_OF_ROOM", 0);
            MaxFailCount = mBonusStartGameMessage.GetAdditionalValueList<int>("FAILS")[selection];
            SetPossibleFailCount();

            var lvlBgText = Scene.FindById<GameComponent>("lovec");
            lvlBgText.GetStateMachine().SendEvent(new ParamEvent<string>("lvl" + (selection + 1)));

            // The first placeholder is filled with MaxFailCount and a literal "{0}" is kept for
            // the second. A pattern such as "f_{0}_{1}" with MaxFailCount 3 becomes "f_3_{0}",
            // which ProcessFailResponse then formats with the fail count. FailStatePattern is
            // overwritten here.
            FailStatePattern = string.Format(FailStatePattern, MaxFailCount, "{0}");
            GameComponent fails = Scene.FindById<GameComponent>(FailPattern);
            // Puts the fail display at zero fails before any replayed picks run.
            fails.GetStateMachine().SendEvent(new ParamEvent<string>(string.Format(FailStatePattern, 0)));

            // Enter action of the "default" state, which each reset step waits on.
            var exitItemState = m_itemStateMachine.FindStateById<AbstractState>("default").EnterAction;
            if (mBonusStartGameMessage.additionalIcons != null)
            {
                // icons lists the picked item indexes, and each of those items is locked.
                for (var i = 0; i < mBonusStartGameMessage.icons.Count; i++)
                {
                    m_items[(int)mBonusStartGameMessage.icons[i]].IsTouchable = false;
                }

                for (var i = 0; i < mBonusStartGameMessage.additionalIcons.Count; i++)
                {
                    // The loop index is copied so each queued lambda reads its own index rather
                    // than the final value of i.
                    var localI = i;
                    // An additionalIcons entry above zero marks a win for icons[i]; zero or below
                    // marks a fail. Only the first configured win or lose state is used.
                    var goingState = mBonusStartGameMessage.additionalIcons[i] > 0 ? m_configReader.WinStates[0].StateKey : m_configReader.LoseStates[0].StateKey;
                    var currentItemEvent = m_itemStateMachine.FindStateById<AbstractState>(goingState).EnterAction;
                    if (mBonusStartGameMessage.additionalIcons[i] > 0)
                        m_queueAnimationManager.AddToQueue(() => ProcessSuccessResponse((int)mBonusStartGameMessage.icons[localI], goingState), currentItemEvent);
                    else
                        m_queueAnimationManager.AddToQueue(() => ProcessFailResponse((int)mBonusStartGameMessage.icons[localI], goingState), currentItemEvent);

                    // After each replayed result, the shared machine goes back to "default", and
                    // the queue waits for that enter action before the next pick plays.
                    m_queueAnimationManager.AddToQueue(() =>
                    {
                        m_itemStateMachine.SendEvent(new ParamEvent<string>("default"));
                    }, exitItemState);
                }
            }
        }

        /// <summary>
        /// Only values[0] is read. A positive value is a win and zero or below is a fail. A null
        /// values list queues nothing.
        /// </summary>
        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            if (response.values != null)
            {
                var result = response.values[0];
                var goingState = result > 0 ? m_configReader.WinStates[0].StateKey : m_configReader.LoseStates[0].StateKey;
                var currentItemEvent = m_itemStateMachine.FindStateById<AbstractState>(goingState).EnterAction;

                if (result > 0)
                    m_queueAnimationManager.AddToQueue(() => ProcessSuccessResponse(selection, goingState), currentItemEvent);
                else
                    m_queueAnimationManager.AddToQueue(() => ProcessFailResponse(selection, goingState), currentItemEvent);

                var exitItemState = m_itemStateMachine.FindStateById<AbstractState>("default").EnterAction;

                m_queueAnimationManager.AddToQueue(() =>
                {
                    m_itemStateMachine.SendEvent(new ParamEvent<string>("default"));
                }, exitItemState);

                // The finish step is queued last, so it runs after the final result and its reset
                // to "default".
                if (isMinigameFinished)
                    m_queueAnimationManager.AddToQueue(() => ProcessFinishResponse(response));
            }
        }

        /// <summary>
        /// Walks zIcons by position, which is treated as the item index.
        /// </summary>
        private void ProcessFinishResponse(BonusLevelResponse response)
        {
            for (int currentIndex = 0; currentIndex < response.zIcons.Count; ++currentIndex)
            {
                // The round counts as won once successes reach PaytableStates.Count - 1; for
                // example, 4 paytable states need 3 successes. The check is inside the loop, so an
                // empty zIcons list leaves IsWon false.
                if (countOfSuccess >= (m_configReader.PaytableStates.Count - 1))
                {
                    IsWon = true;
                }

                var icon = response.zIcons[currentIndex];
                // Only existing items that were not picked are dimmed. They use the win or lose
                // state name with "_dim" appended.
                if (m_items.Count > currentIndex && !m_selectedItemIndexes.Contains(currentIndex))
                {
                    var goingState = icon.value > 0 ? m_configReader.WinStates[0].StateKey : m_configReader.LoseStates[0].StateKey;
                    goingState += "_dim";

                    if (!m_isFinishSubscribed)
                    {
                        m_isFinishSubscribed = true;
                        m_items[currentIndex].OnStateEntered += OnOnStateEntered;
                    }

                    // Entering the dim state on the hooked item raises OnStateEntered, which ends
                    // the round.
                    m_items[currentIndex].SetState(goingState);
                }
            }
        }

        private void ProcessFailResponse(int selection, string goingState)
        {
            SoundManager.Play("item_lose");
            m_selectedItemIndexes.Add(selection);
            // The count is raised before formatting, so the first fail shows the state for 1.
            ++m_failCount;
            GameComponent fails = Scene.FindById<GameComponent>(FailPattern);
            var failState = string.Format(FailStatePattern, m_failCount);
            fails.GetStateMachine().SendEvent(new ParamEvent<string>(failState));
            m_items[selection].SetState(goingState);
            m_itemStateMachine.SendEvent(new ParamEvent<string>(goingState));
        }

        private void ProcessSuccessResponse(int selection, string goingState)
        {
            SoundManager.Play("item_win");
            m_selectedItemIndexes.Add(selection);
            ++countOfSuccess;
            m_items[selection].SetState(goingState);

            // The paytable moves to the state at index countOfSuccess. With 4 states, successes 1
            // to 3 reach states 1 to 3, and later successes leave the display unchanged.
            if ((m_configReader.PaytableStates != null) && (countOfSuccess < m_configReader.PaytableStates.Count))
            {
                Scene.FindById<GameComponent>(m_configReader.m_paytableContainer).GetStateMachine().SendEvent(new ParamEvent<string>(m_configReader.PaytableStates[countOfSuccess].StateKey));
                Scene.FindById<GameComponent>("wins").GetStateMachine().SendEvent(new ParamEvent<string>(m_configReader.PaytableStates[countOfSuccess].StateKey));
            }

            // The queue moves on when this win state's enter action on the shared machine
            // completes.
            m_itemStateMachine.SendEvent(new ParamEvent<string>(goingState));
        }

        /// <summary>
        /// If the round is not won, it finishes at once. Otherwise all items are hidden, "lovec"
        /// plays "win", and the round finishes when that state's enter action is done.
        /// </summary>
        private void OnOnStateEntered(object sender, EventArgs eventArgs)
        {
            if (!IsWon)
            {
                OnFinishAnimationCompleted();
                return;
            }

            foreach (var item in m_items)
            {
                item.Visible = false;
            }

            var currentItemEvent = Scene.FindById<GameComponent>("lovec").GetStateMachine().FindStateById<AbstractState>("win").EnterAction;
            // The Done handler is attached before the event is sent, so the completion is caught.
            currentItemEvent.Done += OnFinishAnimationCompleted;

            Scene.FindById<GameComponent>("lovec").GetStateMachine().SendEvent(new ParamEvent<string>("win"));
        }
    }
}
