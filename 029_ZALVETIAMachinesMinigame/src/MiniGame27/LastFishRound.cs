/*
 * Runs the final pick round. Each pick moves a light, together with a "hole" object, from the
 * previously picked placeholder to the new one, then runs the configured executor with the picked
 * amount. The public StartSelectedAnimation only queues work on the queue animation manager. When
 * that queued entry fires, the protected overload takes a pick, builds the combined light and hole
 * action and hands it to the executor under the runtime key "lightAnim". prevSelection carries
 * over between picks, so each light move starts where the last one ended. Restore replays already
 * opened picks through the same queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Sound;
using ContentSystem;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Resource.Scene.V2;
using Evtero.Scene;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Xml;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame.MiniGame27
{
    internal class LastFishRound : RoundWithNCoice
    {
        /// <summary>
        /// Prefix for this round's content; joined with "lightMove.anim" to load the light's action
        /// set in Create.
        /// </summary>
        private const string Round3Path = "bonus/round3/";
        private ActionActivator m_actvr;
        /// <summary>
        /// Index of the previous pick. -1 means nothing has been picked yet, and the first light
        /// move then starts and ends on the current placeholder.
        /// </summary>
        private int prevSelection = -1;
        private SceneObject m_light;
        /// <summary>
        /// Sequence driving the light. GetCorrectLightActions assumes child 0 is an interpolating
        /// move and child 1 a discrete step, and retargets both in place for every pick.
        /// </summary>
        private SequenceInterval m_abstractIntervalAction;
        /// <summary>
        /// One activator per pending pick, started first in first out each time the light sequence
        /// completes.
        /// </summary>
        private Queue<ActionActivator> _activators = new Queue<ActionActivator>();
        /// <summary>
        /// Light sequence run in parallel with the hole move. It is rebuilt on every pick and
        /// registered as "lightAnim".
        /// </summary>
        private ParallelInterval m_lightWithHoleAction;
        private InterpolateIntervalAction<Vector2D> m_holeMoveAction;
        private Action<Vector2D> m_PositionChanged;
        private Action m_MoveActionDone;
        private Action m_onFinishRoundDone;

        public LastFishRound(SlotsGame game, string path, XmlNode config, int n, int roundId = 3)
            : base(game, path, config, n, roundId)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager,MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager,startParams);

            // Create must run before any pick, because picks cast and reuse the light action
            // cached here.
            m_light = m_scene.FindById<SceneObject>("light");
            var lightMoveAnimActions = m_contentManager.Load<ActionsResource>(Round3Path+"lightMove.anim");
            new SceneBuilder((Evtero.Game)m_game, m_contentManager).LoadActions(m_light, lightMoveAnimActions);
            m_light.StateMachine.SendEvent(new ParamEvent<string>("default"));
            m_abstractIntervalAction = (SequenceInterval)m_light.Actions.Values.First();

        }


        /// <summary>
        /// Runs when a queued pick reaches its turn. It takes one pick off the counter, disables
        /// the item, fetches the executor parameters and replaces parameter 1 with a string built
        /// from the last icon value. For icons [100, 2500], parameter 1 is built from 2500.
        /// </summary>
        protected void StartSelectedAnimation(int selection, double amount,double totalAmount, List<long> icons)
        {
            // Decremented before display, so the counter shows the picks left after this one.
            m_picksAvailable--;
            SetPicksCounter(m_picksAvailable);
            m_items[selection].Enable = false;
            var parameters = m_configReader.executorContexts[0].GetParameters(selection, amount);
            parameters[1] = StringFormater.StringSeparatedByCommaFromNumber(icons.Last());
            // Must come before the "lightAnim" registration, since it builds the
            // m_lightWithHoleAction stored there.
            GetCorrectLightActions(prevSelection, selection, amount, totalAmount);

            // The handler removes itself, so the showdown sound plays once per pick.
            m_abstractIntervalAction.Done += m_abstractIntervalAction_Done;
            m_light.StateMachine.SendEvent(new ParamEvent<string>("show"));

            // Adds the key or overwrites it, so the executor always receives the action built for
            // this pick and not one left from an earlier pick.
            if (!m_configReader.executorContexts[0].RuntimeActions.ContainsKey("lightAnim"))
            {
                m_configReader.executorContexts[0].RuntimeActions.Add("lightAnim", m_lightWithHoleAction);
            }
            else
            {
                m_configReader.executorContexts[0].RuntimeActions["lightAnim"] = m_lightWithHoleAction;
            }
                
            
            // When the light sequence ends, the next queued activator starts, which lets the queue
            // advance to the next pick.
            m_abstractIntervalAction.Done += MAbstractIntervalActionOnDone;

            m_executorStates.Execute(Scene,
                                       m_configReader.executorContexts[0].MethodName,
                                       parameters,
                                       m_configReader.executorContexts[0].RuntimeActions);

            // Stored after execution so the next pick's light travels from this placeholder.
            prevSelection = selection;
        }

        void m_abstractIntervalAction_Done()
        {
            m_abstractIntervalAction.Done -= m_abstractIntervalAction_Done;
            SoundManager.Play("item_showdown");
        }


        /// <summary>
        /// Dequeues only when an activator is waiting; a Done with an empty queue starts nothing.
        /// </summary>
        void MAbstractIntervalActionOnDone()
        {
            m_abstractIntervalAction.Done -= MAbstractIntervalActionOnDone;
            if (_activators.Any())
                _activators.Dequeue().Start();
        }


        /// <summary>
        /// Points the cached light sequence at the new target and builds a fresh hole move with the
        /// same duration and endpoints. Example: the first pick on item 2 with prevSelection -1
        /// moves from item2 to item2, so the light appears without travel. A following pick on item
        /// 5 moves it from item2 to item5.
        /// </summary>
        private void GetCorrectLightActions(int prevSelection, int curSelection, double amount, double totalAmount)
        {
            var scaleAnimAction = (InterpolateIntervalAction<Vector2D>)((SequenceInterval)m_abstractIntervalAction).ChildActions[0];
            var moveOutAction = (DiscreteIntervalAction<Vector2D>)((SequenceInterval) m_abstractIntervalAction).ChildActions[1];

            var fromPosition = GetPlaceHolderPosition(prevSelection < 0 ? curSelection : prevSelection);
            var toPosition = GetPlaceHolderPosition(curSelection);


            scaleAnimAction.StartValue = fromPosition;
            scaleAnimAction.EndValue = toPosition;
            // The discrete second step starts at the destination, so the light leaves from where
            // it arrived.
            moveOutAction.StartValue = toPosition;

            var hole = m_scene.FindById<SceneObject>("hole");
            var holeMoveAction = new InterpolateIntervalAction<Vector2D>()
                   .WithParameters((float)scaleAnimAction.DurationInMilliseconds, fromPosition, toPosition, Vector2D.LinearInterpolation);

            // The handlers are kept in fields so the same delegate instances can be detached when
            // the move ends.
            m_PositionChanged = d =>
            {
                hole.TransformModel.Position = d;
            };


            holeMoveAction.ValueChange += m_PositionChanged;

            // At the end of the move it detaches both handlers and resets the hole. It then pushes
            // the running total into the win display through a response that carries only amount;
            // totalAmount is truncated to long.
            m_MoveActionDone = () =>
            {
                holeMoveAction.ValueChange -= m_PositionChanged;
                holeMoveAction.Done -= m_MoveActionDone;
                hole.StateMachine.SendEvent(new ParamEvent<string>("default"));

                var res = new BonusLevelResponse();
                res.amount = (long) totalAmount;
                UpdateTotalWin(res);
            };


            holeMoveAction.Done += m_MoveActionDone;

            // The hole is shown before the parallel action that moves it is built and run.
            hole.StateMachine.SendEvent(new ParamEvent<string>("show"));
            m_lightWithHoleAction = new ParallelInterval(m_abstractIntervalAction, holeMoveAction);
        }

        /// <summary>
        /// A negative selection returns the fixed point (40, 40). Otherwise it returns the position
        /// of the object with id "item{n}_placeholder"; selection 4 looks up "item4_placeholder".
        /// </summary>
        Vector2D GetPlaceHolderPosition(int selection)
        {
            if (selection < 0)
                return new Vector2D(40, 40);;
            var holeName = string.Format("item{0}_placeholder", selection);
            return m_scene.FindById<SceneObject>(holeName).TransformModel.Position;
        }
        

        /// <summary>
        /// Queue callback: levelAmount becomes the pick amount and amount becomes the running total
        /// shown when the hole move ends.
        /// </summary>
        protected override void StartSelectedAnimation(int selection, BonusLevelResponse response, ActionActivator actvr)
        {
            StartSelectedAnimation(selection, response.levelAmount, response.amount, response.icons.ToList());
        }

        /// <summary>
        /// Does not animate right away. It queues an activator for the light chain, plus a
        /// zero-length action with the pick callback. On the last pick, touch is disabled at once
        /// and the final animation is queued after the pick as an Extra entry.
        /// </summary>
        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            if(isMinigameFinished)
                SetRoundTouchable(false);

            var emptyAction = new EmptyIntervalAction(0);
            var activator = new ActionActivator(Game.FramePulse, emptyAction);
            _activators.Enqueue(activator);
            m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(selection, response, m_actvr), emptyAction);

            // Проигрывание финальной анимации
            if (isMinigameFinished)
            {
                m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selection, response), ActionType.Extra);
            }
        }

        /// <summary>
        /// Writes each response icon into the item at the same index and dims items still enabled,
        /// that is, not picked. It hides the overlay, resets the light and calls
        /// OnFinishAnimationCompleted once the enter action of fakeAnim_state is done. icons must
        /// not hold more entries than m_items.
        /// </summary>
        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            for (int i = 0; i < response.icons.Count; i++)
            {
                var item = m_items[i];
                item.NumberText = response.icons[i];
                if (item.Enable)
                    item.SetState("dimmed");
            }
            var dimmed = m_scene.FindById<SceneObject>("dimmed");
            if(dimmed!= null)
                dimmed.StateMachine.SendEvent(new ParamEvent<string>("hide"));

            m_light.StateMachine.SendEvent(new ParamEvent<string>("default"));

            var fakeAnim = m_scene.FindById<SceneObject>("fakeAnim");
            var fakeAnimState = fakeAnim.StateMachine.FindStateById("fakeAnim_state");
            // The one-shot handler is attached before the state event is sent, so it is in place
            // when the state starts.
            m_onFinishRoundDone = () =>
            {
                fakeAnimState.EnterAction.Done -= m_onFinishRoundDone;
                OnFinishAnimationCompleted();
            };
            fakeAnimState.EnterAction.Done += m_onFinishRoundDone;


           
            fakeAnim.StateMachine.SendEvent(new ParamEvent<string>("fakeAnim_state"));
            HideLightHoleResources();
        }

        /// <summary>
        /// Hides the optional "shineArea" child of every item; items without one are skipped.
        /// </summary>
        private void HideLightHoleResources()
        {
            for (var i = 0; i < m_items.Count; i++)
            {
                var item = m_items[i];
                var shineArea = item.Container.FindById<SceneObject>("shineArea");
                if (shineArea != null)
                    shineArea.Visible = false;
            }
        }
        protected override void OnRoundItemSelected(int selection = -1)
        {
            base.OnRoundItemSelected(selection);
            SoundManager.Play("item_click");
         }

        /// <summary>
        /// Rebuilds the round from a restore message. For a new level, icons come from
        /// response.icons in pick order (indexed by i); otherwise they come from RESTORE_ICONS,
        /// indexed by item. The starting total is amount minus the opened values, which the replay
        /// then adds back. Example: amount 900, choices [1, 4], icons[1]=200, icons[4]=300: the
        /// total starts at 400, then rises to 600 and 900.
        /// </summary>
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            base.Restore(mBonusStartGameMessage);

            var listIcons = new List<long>();
            var selections = new List<int>();
            var isNewBonusLevel = mBonusStartGameMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false);
            var icons = isNewBonusLevel ? mBonusStartGameMessage.icons.ToList() : mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS").Select(x => (long) x).ToList();
            var userChoices = mBonusStartGameMessage.userChoices.ToList();
            // Picks left are BONUS_ROUND plus the choices already made. The count is lowered by
            // one more when the choice was not made in a new level.
            var picksCount = mBonusStartGameMessage.GetAdditionalValue("BONUS_ROUND", 0) + userChoices.Count;

            double sum = mBonusStartGameMessage.amount;

            // вычисляем за сколько в начале карточки уже открыты 
            if (icons.Any())
            {
                if (isNewBonusLevel) sum -= icons.Sum();
                else
                {
                    var tempSum = 0.0;
                    foreach (var userChoice in userChoices) tempSum += icons[userChoice];
                    sum -= tempSum;
                }
            }
           
            UpdateTotalWin(new BonusLevelResponse {amount = (long) sum});
            if (!isNewBonusLevel) picksCount--;

            // отключаем открытые карточки
            foreach (var userChoice in userChoices)
                m_items[userChoice].IsTouchable = false;
            SetPicksCounter(picksCount);

            // Дальше запускаем анимацию открытия для всех открытых карточек
            var count = userChoices.Count;
            
            for (int i = 0; i < m_items.Count; i++)
            {
                m_items[i].IsTouchable = !userChoices.Contains(i);
            }
           
            for (int i = 0; i < count; i++)
            {
                var selectedIndex = userChoices[i];
                var itemAmount = isNewBonusLevel ? (int) icons[i] : (int) icons[selectedIndex];
                selections.Add(selectedIndex);
                // Each replayed pick uses the loseAnim_state enter action, both as its queue
                // action and for its activator.
                var loseAnimState = m_scene.FindById<SceneObject>("loseAnim").StateMachine.FindStateById("loseAnim_state");
                var activator = new ActionActivator(Game.FramePulse, loseAnimState.EnterAction);
                _activators.Enqueue(activator);
                // In the closure, the shared sum and listIcons build up pick by pick, so each
                // replayed pick shows the cumulative total and its own value as the last icon.
                m_queueAnimationManager.AddToQueue(() =>
                {
                    sum += itemAmount;
                    SetPicksCounter(picksCount);
                    listIcons.Add(itemAmount);
                    StartSelectedAnimation(selectedIndex,(int)itemAmount, sum, listIcons.ToList());
                    picksCount--;
                }, loseAnimState.EnterAction);
                
                // An item value of zero queues the final animation directly after that pick.
                if (int.Parse(itemAmount.ToString()) == 0) m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selectedIndex, mBonusStartGameMessage), ActionType.Extra);




            }

        }

        /// <summary>
        /// Ends each held action, empties the activator queue and clears the fields before the base
        /// disposal.
        /// </summary>
        public override void Dispose()
        {
            if (m_actvr != null)
            {
                m_actvr.End();
                m_actvr = null;
            }
            if (m_abstractIntervalAction != null)
            {
                m_abstractIntervalAction.End();
                m_abstractIntervalAction = null;
            }
            if (_activators != null)
            {
                _activators.Clear();
                _activators = null;
            }
            if (m_lightWithHoleAction != null)
            {
                m_lightWithHoleAction.End();
                m_lightWithHoleAction = null;
            }
            if (m_holeMoveAction != null)
            {
                m_holeMoveAction.End();
                m_holeMoveAction = null;
            }
            base.Dispose();

        }
    }
}
