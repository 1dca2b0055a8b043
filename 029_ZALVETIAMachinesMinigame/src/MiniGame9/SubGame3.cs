/*
 * Runs an 18-button pick round. Create builds the scene from bonus/round3, writes a sorted prize
 * value into each box, wires each button and starts a looping roll animation on the swords. A
 * press plays a shine animation, and a release raises ItemSelected. ShowResult, or RestoreResults
 * after a restored start, then builds a sword-to-box sequence for the chosen button. Normal result
 * sequences start one at a time through a queue, each non-final one starting the next when it
 * finishes; restored ones start at once. Once a response lists all 18 icons, the box holding the
 * amount plays its win animation and AnimationFinished is raised. Destroy stops the tracked
 * activators and disposes the sound manager and scene.
 */
using System;
using System.Collections.Generic;

using ZALVETIA.Machines;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;

using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;

using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

using XLog;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Minigame.MiniGame9
{
    internal class SubGame3 : MiniGame.ISubGame9
    {
        /// <summary>
        /// Set only when Create runs with a restored start. Besides feeding RestoreResults, a
        /// non-null value makes ShowAnimationResult take box values from response.values in order
        /// instead of from amount. RestoreResults sets it back to null.
        /// </summary>
        private BonusLevelResponse m_restoreResponse;

        private const string Path = "bonus/round3/";

        private ISoundManager _mManager;

        #region Строковые шаблоны
        /// <summary>
        /// Scene ids built from these patterns are 1-based: button index 0 maps to btn1, sword1,
        /// roll1 and so on.
        /// </summary>
        private const string BUTTONS_PATTERN = "btn{0}";
        /// <summary>
        /// Number of buttons and swords; also the icon count at which ShowItem treats a response as
        /// the final pick.
        /// </summary>
        private const int SELECTION_COUNT = 18;

        private const string SELECTEN_PATTERN = Path + "sword{0}";

        private const string ANIMATION_SWORD_UP = "up{0}";
        private const string ANIMATION_ROLL_SWORD = "roll{0}";
        private const string ANIMATION_SHINE_SWORD = "shine{0}";
        private const string ANIMATION_STATIC_SWORD = "static{0}";

        /// <summary>
        /// Two placeholders: the box number, then the slot number inside that box, both 1-based.
        /// For example, box index 1 and pick 2 give to_box_sword23.
        /// </summary>
        private const string PATTERN_TO_BOX = "to_box_sword{0}{1}";
        private const string ANIMATION_TO_BOX = "swords/to_box/" + PATTERN_TO_BOX;

        private const string PATTERN_BOX = "box{0}_anim";
        private const string ANIMATION_BOX_SHINE = "boxes/box{0}_shine";
        private const string ANIMATION_BOX_WIN = "boxes/box{0}_win";
        #endregion

        #region Поля
        private SceneObject m_scene;
        private SlotsGame m_game;
        /// <summary>
        /// Activators started immediately by a forced AddActivatorsSet (the restore path). They
        /// bypass the queue and are stopped only in Destroy.
        /// </summary>
        List<ActionActivator> m_activators;
        List<int> m_buttonsSelected = new List<int>();
        /// <summary>
        /// The set now running through the queue; null means the next added set may start at once.
        /// </summary>
        ActionActivator[] m_currActivatorsSet;
        /// <summary>
        /// Sets waiting for the current one to finish; ToNextAction takes them out in FIFO order.
        /// </summary>
        Queue<ActionActivator[]> m_activatorsSetQueue = new Queue<ActionActivator[]>(4);
        private ParallelInterval m_Rollactions;
        private ActionActivator m_RollActiovator;
        private ActionActivator m_buttonactionActivator;
        /// <summary>
        /// Button indexes that already carry a StateChanged handler, so repeated presses don't
        /// stack duplicate OnUpButton handlers.
        /// </summary>
        private readonly HashSet<int> m_upSubscribed = new HashSet<int>();
        /// <summary>
        /// True only inside RestoreResults, which makes AddActivatorsSet start sets immediately.
        /// </summary>
        private bool m_restore = false;
        private List<Button> m_buttons;
        private List<int> m_values;
        /// <summary>
        /// Set by the first selection or by a restore; ShowItem hooks the roll stop only once this
        /// is true.
        /// </summary>
        private bool m_stopRolling;
        /// <summary>
        /// Divisor applied to every box value before it is displayed.
        /// </summary>
        private int m_coefficent;
        #endregion

        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(SubGame3).Name);

        public event EventHandler<MiniGame.ItemSelectedEventArgs> ItemSelected;
        public event EventHandler AnimationTransition;
        public event EventHandler AnimationFinished;

        public SceneObject Scene { get { return m_scene; } }

        #region Константы игры
        string GetButton(int index)
        {
            return string.Format(BUTTONS_PATTERN, index);
        }
        #endregion

        public void Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response, MinigameStartParams startParams, int coefficent)
        {
            var sceneResource = contentManager.Load<SceneResource>(Path + "scene.object");

            var builder = new SceneBuilder();
            m_scene = builder.BuildScene(game, contentManager, sceneResource);
            m_game = game;
            m_coefficent = coefficent;

            FillSelectionControls();

            // One slot list per box, with box i getting i + 3 slots (3, 4, 5 and 6).
            // GetIndexOfPick therefore handles only box indexes 0 to 3.
            for (int i = 0; i < 4; ++i)
            {
                int index = i + 3;
                List<int> list = new List<int>();
                for (int j = 0; j < index; j++)
                {
                    // -1 marks an unused slot; GetIndexOfPick fills slots from the front.
                    list.Add(-1);
                }
                m_indexes.Add(list);
            }

            if (!startParams.IsRestored)
            {
                m_values = response.values;
            }
            else
            {
                // On restore, box values come from the RESTORE_ICONS extra list when it is
                // present, otherwise from response.values.
                m_values = response.GetAdditionalValueList<int>("RESTORE_ICONS") ?? response.values;
                m_restoreResponse = response;

            }

            // Sorting happens in place and fixes the box order, and GetIndexOfBox later maps an
            // amount back to its position here. For example, [500, 100, 250] becomes [100, 250,
            // 500], so an amount of 250 lands in box index 1 (box2).
            m_values.Sort();
            for (int i = 0; i < m_values.Count; i++)
            {
                SetValueText(string.Format(PATTERN_BOX, i + 1), m_values[i]);
            }

            _mManager = BaseSoundManager.Manager(game, StateType.PlayState, new PackageInfo("game9_common.zip", "bonus/round3"));
            // Rolling already starts in Create, before Start is called.
            StartRoll();
        }

        /// <summary>
        /// Sets touchability for all buttons together; RestoreResults uses it to lock input while
        /// the restored results play.
        /// </summary>
        protected virtual void EnableControls(bool enable)
        {
            foreach (Button b in m_buttons)
                b.IsTouchable = enable;
        }

        /// <summary>
        /// Runs on a button's Up. It locks that button, flags the roll to stop at the next
        /// ShowItem, hides that sword's roll object and reports the 0-based index to ItemSelected
        /// subscribers.
        /// </summary>
        private void OnItemSelected(int index)
        {
            this.m_buttons[index].IsTouchable = false;
            m_stopRolling = true;
            m_scene.FindById<SceneObject>(string.Format(ANIMATION_ROLL_SWORD, index + 1)).SetVisibility(false);
            Log.Debug("SubGame3.OnItemSelected: " + index);
            if (ItemSelected != null) ItemSelected.Invoke(this, new MiniGame.ItemSelectedEventArgs(index));
        }

        /// <summary>
        /// Per box, the slot numbers already given to swords that landed in it; the lists are
        /// created in Create.
        /// </summary>
        private readonly List<List<int>> m_indexes = new List<List<int>>();
        private void FillSelectionControls()
        {
            this.m_buttons = new List<Button>(SELECTION_COUNT);
            for (int i = 0; i < SELECTION_COUNT; ++i)
            {
                Button button = m_scene.FindById<StackedButton>(GetButton(i + 1));
                this.m_buttons.Add(button);

                // Copied into a local so that each lambda captures its own index; capturing i
                // would share one variable across all iterations of the for loop.
                int choose = i;

                button.Up += (AbstractButton b, Touch t1, Touch t2) => { OnItemSelected(choose); };

                button.TouchEvent += (SceneObject b, AbstractTouchEvent t1) => { OnPressedButton(choose); };
            }
        }

        #region
        /// <summary>
        /// Builds one roll animation per non-null button, joins them into a single parallel
        /// interval and repeats it on the frame pulse. ShowItem later stops it through
        /// m_Rollactions.Done.
        /// </summary>
        private void StartRoll()
        {
            for (int index = 0; index < SELECTION_COUNT; index++)
            {
                if (m_buttons[index] != null)
                {
                    List<AbstractIntervalAction> list = new List<AbstractIntervalAction>();
                    list.AddRange(
                        Utils.BuildItemActions(m_scene, string.Format(SELECTEN_PATTERN, index + 1), string.Format(ANIMATION_ROLL_SWORD, index + 1)));
                    ParallelInterval parallelInterval = new ParallelInterval(list);
                    // Appends to the rolling field, which holds one entry per button after this
                    // single call.
                    rolling.Add(parallelInterval);
                }
            }
            m_Rollactions = new ParallelInterval(rolling);
            m_RollActiovator = new ActionActivator(m_game.FramePulse, new RepeatInterval(m_Rollactions, 0));
            m_RollActiovator.Start();
        }
        #endregion
        List<AbstractIntervalAction> rolling = new List<AbstractIntervalAction>();
        #region Анимации Mouse Down
        /// <summary>
        /// Runs on a touch event. It plays the sword's shine animation and, on the first press of
        /// that button, hooks StateChanged so that each later state change plays the static
        /// animation.
        /// </summary>
        private void OnPressedButton(int index)
        {
            List<AbstractIntervalAction> list = new List<AbstractIntervalAction>();
            list.AddRange(Utils.BuildItemActions(this.m_scene, string.Format(SELECTEN_PATTERN, index + 1), string.Format(ANIMATION_SHINE_SWORD, index + 1)));
            var parallel = new ParallelInterval(list);
            // Only the latest press activator is kept, and that is the one Destroy stops.
            this.m_buttonactionActivator = new ActionActivator(m_game.FramePulse, parallel);
            this.m_buttonactionActivator.Start();


            if (m_upSubscribed.Add(index))
                this.m_buttons[index].StateChanged += (AbstractButton button, bool b) => { OnUpButton(index); };

        }
        #endregion

        #region Анимации ButtonUp
        /// <summary>
        /// Returns the sword to its static animation. The activator stays local and runs until the
        /// animation ends.
        /// </summary>
        private void OnUpButton(int index)
        {
            List<AbstractIntervalAction> list = new List<AbstractIntervalAction>();
            list.AddRange(
                Utils.BuildItemActions(m_scene, string.Format(SELECTEN_PATTERN, index + 1), string.Format(ANIMATION_STATIC_SWORD, index + 1)));
            ParallelInterval parallel = new ParallelInterval(list);
            ActionActivator action = new ActionActivator(m_game.FramePulse, parallel);
            action.Start();
        }
        #endregion

        /// <summary>
        /// AnimationTransition is invoked without a null check, so a handler must be attached
        /// before Start. The background music then loops.
        /// </summary>
        public void Start()
        {
            AnimationTransition(this, EventArgs.Empty);
            this._mManager.Play("bg_music", true);
        }

        public void RestoreResults()
        {
            // Does nothing unless Create ran with a restored start. Both exits leave
            // m_restoreResponse null, so a second call also does nothing.
            if (m_restoreResponse == null)
                return;

            List<long> list = m_restoreResponse.icons;
            if (list == null)
            {
                m_restoreResponse = null;
                return;
            }

            // m_restore forces AddActivatorsSet to start at once; m_stopRolling makes each
            // ShowItem below hook the roll stop.
            m_restore = true;
            m_stopRolling = true;
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            for (int i = 0; i < list.Count; ++i)
            {
                // Запоминаем выбор.
                m_buttonsSelected.Add((int)list[i]);

                // ShowItem runs while m_restoreResponse is still set, so ShowAnimationResult picks
                // each item's box from response.values using the running m_count, not from amount.
                AbstractIntervalAction item = ShowItem(m_restoreResponse, (int)m_restoreResponse.icons[i]);

                item.Beginning += () =>
                {
                    _mManager.Play("item_win");
                };

                actions.Add(item);
            }

            // Создаём последовательность действий.
            AbstractIntervalAction seqAction = new SequenceInterval(actions);
            // Buttons lock when the replay begins. When it ends, they are re-enabled except those
            // picked in the restored icons.
            seqAction.SubscribeFireOnceEvent((a) => seqAction.Beginning += a, (a) => seqAction.Beginning -= a, () => { EnableControls(false); });

            seqAction.SubscribeFireOnceEvent((b) => seqAction.Done += b, (b) => seqAction.Done -= b,
              () =>
              {
                  // Включаем кнопки.
                  for (int k = 0; k < SELECTION_COUNT; ++k)
                  {
                      if (!m_buttonsSelected.Contains(k))
                          this.m_buttons[k].IsTouchable = true;
                  }
              }
            );

            // Запускаем последовательность.
            ActionActivator[] activatorsSet = new ActionActivator[1]
            {
                new ActionActivator(m_game.FramePulse, seqAction)
            };
            // Passing true starts the set at once, outside the queue. m_restore is reset
            // afterwards so later ShowResult calls queue normally.
            AddActivatorsSet(activatorsSet, m_restore);
            m_restore = false;

            m_restoreResponse = null;
        }

        /// <summary>
        /// Stops queued, forced, current, roll and last-press activators before disposing the sound
        /// manager and scene, so no running action is left driving objects of a disposed scene.
        /// </summary>
        public void Destroy()
        {
            foreach (ActionActivator[] actionActivatorArray in m_activatorsSetQueue)
            {
                foreach (ActionActivator actionActivator in actionActivatorArray)
                    actionActivator.Stop();
            }
            m_activatorsSetQueue.Clear();

            if (m_activators != null)
            {
                foreach (ActionActivator activator in m_activators)
                    activator.Stop();
                m_activators = null;
            }

            if (m_currActivatorsSet != null)
            {
                foreach (ActionActivator actionActivator in m_currActivatorsSet)
                    actionActivator.Stop();
                m_currActivatorsSet = null;
            }

            if (m_RollActiovator != null)
            {
                m_RollActiovator.Stop();
                m_RollActiovator = null;
            }

            if (m_buttonactionActivator != null)
            {
                m_buttonactionActivator.Stop();
                m_buttonactionActivator = null;
            }

            if (_mManager != null)
            {
                _mManager.Dispose();
                this._mManager = null;
            }

            m_scene.Dispose();
            m_scene = null;
        }

        #region ISubGame9 Members


        public string ContentPath
        {
            // Any read throws NotSupportedException.
            get { throw new NotSupportedException(); }
        }

        public ISoundManager Manager
        {
            get { return _mManager; }
        }

        #endregion

        #region ISubGame9 Members

        /// <summary>
        /// Goes through the queue, because m_restore is false outside RestoreResults. Results of
        /// quick successive picks therefore play one after another, with item_win sounding as each
        /// one begins.
        /// </summary>
        public void ShowResult(BonusLevelResponse response, int localSelection)
        {
            var action = ShowItem(response, localSelection);

            action.Beginning += () =>
            {
                _mManager.Play("item_win");
            };

            ActionActivator[] activatorsSet = new ActionActivator[1] { new ActionActivator(m_game.FramePulse, action) };
            AddActivatorsSet(activatorsSet, m_restore);
        }

        private AbstractIntervalAction ShowItem(BonusLevelResponse response, int localSelection)
        {
            AbstractIntervalAction action;

            // A response listing all 18 icons marks the last pick: the box holding the final
            // amount plays its win animation after the sword lands. The test looks at the whole
            // response, so during a restore every item takes the same branch.
            if (response.icons.Count == SELECTION_COUNT)
            {
                int indexOfBox = GetIndexOfBox((int)response.amount);

                List<AbstractIntervalAction> listBoxShine = new List<AbstractIntervalAction>();
                listBoxShine.AddRange(Utils.BuildItemActions(m_scene, string.Format(PATTERN_BOX, indexOfBox + 1), string.Format(ANIMATION_BOX_WIN, indexOfBox + 1)));
                ParallelInterval boxAnim = new ParallelInterval(listBoxShine);

                action = new SequenceInterval(new[]
                {
                    // Последовательность действий
                    ShowAnimationResult(response, localSelection),

                    boxAnim
                });

                action.Beginning += () => { _mManager.Play("end_win"); };

                // This branch doesn't call ToNextAction, so no set queued after the final result
                // is started.
                action.Done += () => { AnimationFinished(this, EventArgs.Empty); };
            }
            else
            {
                action = new SequenceInterval(new[]
                {
                    ShowAnimationResult(response, localSelection)
                });
                // Finishing a non-final result starts the next queued set.
                action.Done += ToNextAction;
            }

            // Several actions can carry this handler before any of them begins, as in
            // RestoreResults. The first to begin sets m_RollActiovator to null, so the later ones
            // only play the sound.
            if (m_stopRolling && m_RollActiovator != null)
                action.Beginning += () =>
                {
                    if (m_RollActiovator != null)
                    {
                        // The stop waits for the roll interval's next Done instead of halting it
                        // at once.
                        m_Rollactions.Done += m_RollActiovator.Stop;
                        m_RollActiovator = null;
                    }
                    _mManager.Play("item_win");
                };

            return action;
        }

        /// <summary>
        /// When the two indexes differ, locks the userSelection button and unlocks the
        /// localSelection button; equal indexes leave both as they are.
        /// </summary>
        public void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (userSelection != localSelection)
            {
                this.m_buttons[userSelection].IsTouchable = false;
                this.m_buttons[localSelection].IsTouchable = true;
            }
        }
        #endregion
        /// <summary>
        /// Position in response.values for the next restored item; it advances only while
        /// m_restoreResponse is set.
        /// </summary>
        private int m_count = 0;

        /// <summary>
        /// Sequence: the chosen sword rises and its object is then hidden, after which the flight
        /// into a slot of the matching box runs in parallel with that box's shine.
        /// </summary>
        private AbstractIntervalAction ShowAnimationResult(BonusLevelResponse response, int localSelection)
        {
            int indexOfBox;

            if (m_restoreResponse != null)
            {
                indexOfBox = GetIndexOfBox((int)response.values[m_count]);
                m_count++;
            }
            else
                indexOfBox = GetIndexOfBox((int)response.amount);

            // Reserves a slot in the box so that swords landing in the same box get different
            // slots.
            int pickOfBox = GetIndexOfPick(indexOfBox);

            List<AbstractIntervalAction> list = new List<AbstractIntervalAction>();
            list.AddRange(Utils.BuildItemActions(m_scene, string.Format(SELECTEN_PATTERN, localSelection + 1), string.Format(ANIMATION_SWORD_UP, localSelection + 1)));
            ParallelInterval bonusAnimationResult = new ParallelInterval(list);

            bonusAnimationResult.Done += () =>
            {
                m_scene.FindById<SceneObject>(string.Format(SELECTEN_PATTERN, localSelection + 1)).SetVisibility(false);
            };

            List<AbstractIntervalAction> listActionMoveToBox = new List<AbstractIntervalAction>();
            // For example, box index 2 and pick 0 select the object to_box_sword31 and the
            // animation swords/to_box/to_box_sword31.
            listActionMoveToBox.AddRange(Utils.BuildItemActions(m_scene, string.Format(PATTERN_TO_BOX, indexOfBox + 1, pickOfBox + 1), string.Format(ANIMATION_TO_BOX, indexOfBox + 1, pickOfBox + 1)));
            ParallelInterval actionMoveToBox = new ParallelInterval(listActionMoveToBox);

            List<AbstractIntervalAction> listActionBoxShine = new List<AbstractIntervalAction>();
            listActionBoxShine.AddRange(Utils.BuildItemActions(m_scene, string.Format(PATTERN_BOX, indexOfBox + 1), string.Format(ANIMATION_BOX_SHINE, indexOfBox + 1)));
            var boxShine = new ParallelInterval(listActionBoxShine);

            ParallelInterval parallel2 = new ParallelInterval(new[]
            {
                actionMoveToBox,
                boxShine
            });

            return new SequenceInterval(new[]
            {
                bonusAnimationResult,
                parallel2   
            });
        }

        /// <summary>
        /// Draws random numbers below the box's slot count until one not yet recorded appears, then
        /// stores it in the first -1 slot. Example with box 0 at [-1,-1,-1]: a draw of 2 gives
        /// [2,-1,-1]; a later draw of 2 is rejected and a draw of 0 gives [2,0,-1]. The loop exits
        /// only on an unused value, so each call needs a free slot: at most 3 to 6 picks for boxes
        /// 0 to 3.
        /// </summary>
        private int GetIndexOfPick(int indexOfBox)
        {
            Random random = new Random();
            int result;

            bool isUnused;
            do
            {
                result = random.Next(0, m_indexes[indexOfBox].Count);
                if (m_indexes[indexOfBox].Contains(result))
                {
                    isUnused = false;
                    continue;
                }
                isUnused = true;
            } while (!isUnused);

            for (int i = 0; i < m_indexes[indexOfBox].Count; i++)
            {
                if (m_indexes[indexOfBox][i] == -1)
                {
                    m_indexes[indexOfBox][i] = result;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Linear search over the sorted values. It returns the first position holding amount, so
        /// duplicate values map to the lowest box, and it returns -1 when the amount is absent.
        /// </summary>
        private int GetIndexOfBox(int amount)
        {
            for (int i = 0; i < m_values.Count; ++i)
            {
                if (m_values[i] == amount)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Writes the value into every bitmap text under the box and skips box ids that aren't
        /// found. Integer division truncates, so 2550 with a coefficient of 100 shows 25 after
        /// comma formatting; a zero coefficient throws DivideByZeroException.
        /// </summary>
        private void SetValueText(string boxId, int value)
        {
            var scene = m_scene.FindById<SceneObject>(boxId);
            if (scene != null)
            {
                var bitmapTexts = scene.FindByType<BitmapTextSceneObject>();
                foreach (var bitmapText in bitmapTexts)
                {
                    bitmapText.TextRenderer.Text = ZALVETIA.Machines.StringFormater.StringSeparatedByCommaFromNumber(value / m_coefficent);
                }
            }
        }

        #region
        /// <summary>
        /// A forced set starts at once and is kept in m_activators. Otherwise the set either
        /// becomes current or waits in the queue.
        /// </summary>
        private void AddActivatorsSet(ActionActivator[] activatorsSet, bool forceActivatorStart = false)
        {

            if (forceActivatorStart)
            {
                if (m_activators == null)
                    m_activators = new List<ActionActivator>(4);

                foreach (ActionActivator activator in activatorsSet)
                {
                    m_activators.Add(activator);
                    activator.Start();
                }
            }
            else if ((m_activatorsSetQueue.Count <= 0) && m_currActivatorsSet == null)
            {
                m_currActivatorsSet = activatorsSet;

                foreach (ActionActivator actionActivator in activatorsSet)
                    actionActivator.Start();
            }
            else
            {
                m_activatorsSetQueue.Enqueue(activatorsSet);
            }
        }

        /// <summary>
        /// Called from Done of non-final results. It clears the finished set and starts the oldest
        /// queued one, leaving the queue idle when it is empty.
        /// </summary>
        private void ToNextAction()
        {
            m_currActivatorsSet = null;

            if (m_activatorsSetQueue.Count > 0)
            {
                ActionActivator[] activatorsSet = m_activatorsSetQueue.Dequeue();
                m_currActivatorsSet = activatorsSet;
                foreach (ActionActivator actionActivator in activatorsSet)
                    actionActivator.Start();
            }
        }
        #endregion
    }
}
