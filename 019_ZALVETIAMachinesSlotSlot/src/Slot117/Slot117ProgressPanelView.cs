/*
 * Runs the timed animation for a progress bar panel: stars fly from reel icons into numbered slots
 * named star_1..star_size, while a counter text and a coin prize text are updated and a win plays
 * when the bar fills. Initialize must run first, because it caches the scene nodes, the animation
 * durations of symbol 17 and the pool of fly_object_N nodes. IncrementProgress then builds one
 * ordered list of interval actions and hands it to the ActionLauncher, returning the launcher's
 * task. That list holds the coin update, optional popup and skip messages, the symbol 17 sequence,
 * batches of flying stars, the counter update and the win and reset steps. _currentProgress is
 * shared across calls and is advanced while the fly actions are built, not while they play. Skip
 * ends the launcher and stops all reel animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events.SkipEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V3;

using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Utils;
using Slots.Common.Utils.AnimatePropertyActions;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    internal class Slot117ProgressPanelView : IProgressPanelView
    {
        /// <summary>
        /// Flight time in milliseconds of one star from a regular icon, and also the ceiling for
        /// each star in the symbol 17 sequence.
        /// </summary>
        private const float FLY_OBJECT_TIME = 512f;
        /// <summary>
        /// Time budget shared by all symbol 17 stars: 8 stars get 250 ms each, while 2 stars would
        /// get 1000 ms, which is capped to FLY_OBJECT_TIME.
        /// </summary>
        private const float TOTAL_FLY_OBJECTS_TIME = 2000f;
        /// <summary>
        /// Pause used both before and after the run of symbol 17 stars.
        /// </summary>
        private const int START_FLY_ITEMS_DELAY = 500;
        /// <summary>
        /// In GetFlyBallAction the star appears this long after the icon action starts, and
        /// DELAY_BEFORE_TRANSITION_TO_ICON_13 later the entity's drawable index is set to 13.
        /// </summary>
        private const int DELAY_BEFORE_ADDING_STAR_TO_FLY = 2500;
        private const int DELAY_BEFORE_TRANSITION_TO_ICON_13 = 700;
        private const string PANEL_NAME = "progress_bar_holder";

        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Entities animated by GetFlyBallAction during one IncrementProgress call, cleared at its
        /// start; when skip is enabled, a stop action is added for each of them.
        /// </summary>
        private List<Entity> _animEntities = new List<Entity>();

        private GameStateMachine<SpinResponse> _stateMachine;
        private MachineEnvironment _machineEnvironment;
        private ActionLauncher _actionLauncher;

        private ControlNode _soundAddObject;
        private ControlNode _panel;
        private ControlNode _prize;
        private ControlNode _coinsIcon;

        private ControlNode _progressAnimItem;
        private ControlNode _winProgressAnimItem;

        private BitmapTextNode _valueTxt;
        private BitmapTextNode _coinsTxt;

        /// <summary>
        /// Pool of fly_object_1..N; its size limits how many stars fly at once in a batch and caps
        /// the symbol 17 star count in its first branch.
        /// </summary>
        private List<ControlNode> _progressBalls;

        /// <summary>
        /// Offsets and symbol size used only by GetGirlHolderPosition to place the start point of
        /// symbol 17 stars.
        /// </summary>
        private Vector2D _iconsOffset;
        private Vector2D _girlOffset;
        private Vector2D _iconSize;

        /// <summary>
        /// Number of lit stars as tracked by this view; targets are _currentProgress + 1, wrapped
        /// past size.
        /// </summary>
        private int _currentProgress;
        private float _flyItemTime;

        private bool _isSkipEnabled;
        /// <summary>
        /// Set by ResetProgressiveIcons and consumed once by CalculateLadyItemsCount, which then
        /// takes its second branch.
        /// </summary>
        private bool _isReseted;

        /// <summary>
        /// Indexed by the row of symbol 17 on reel 2, so only rows 0 to 2 are covered.
        /// </summary>
        private int[] _wildDuration = new int[3];
        private int[] _collapseDuration = new int[3];
        private int _landDuration;


        public Slot117ProgressPanelView(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Fluent switch: with it, IncrementProgress sends Enabled before the animation and
        /// Disabled at the end, whenever icons are present.
        /// </summary>
        public Slot117ProgressPanelView WithSkipAnimation()
        {
            _isSkipEnabled = true;
            return this;
        }

        /// <summary>
        /// Must run before any other member. Apart from the fly object loop, the FindById results
        /// are used without null checks.
        /// </summary>
        public void Initialize(ProgressPanelViewParameters parameters)
        {
            _panel = parameters.GameScene.FindById<ControlNode>(PANEL_NAME);
            _prize = _panel.FindById<ControlNode>("box_pb");
            _soundAddObject = _panel.FindById<ControlNode>("star_land");
            _coinsIcon = _panel.FindById<ControlNode>("Coin");

            _valueTxt = _panel.FindById<BitmapTextNode>("value_txt");
            _coinsTxt = _panel.FindById<BitmapTextNode>("prizeCoins");

            _progressAnimItem = _panel.FindById<ControlNode>("star_progress");
            _winProgressAnimItem = _panel.FindById<ControlNode>("star_progress_win");

            _machineEnvironment = parameters.MachineEnvironment;

            _iconSize = _machineEnvironment.ReelConfig.SymbolSize;
            _iconsOffset = _machineEnvironment.SlotScene.BfSearch<ControlNode>("icons_holder").TransformModel.Position;

            _stateMachine = _machineEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();

            // The template icon is read only for its star placeholder position and its action
            // durations; the reel entity is fetched separately later.
            var icon17 = _machineEnvironment.IconModel.Icon(17, true);
            _girlOffset = icon17.BfSearch<ContainerNode>("stars_placeholder").TransformModel.Position;

            var icon17Actions = icon17.GetActions();
            // Reads the wild0..wild2 and collapse_0..collapse_2 actions, one per row index.
            for (int i = 0; i < 3; i++)
            {
                _wildDuration[i] = (int)icon17Actions[string.Format("wild{0}", i)].DurationInMilliseconds;
                _collapseDuration[i] = (int)icon17Actions[string.Format("collapse_{0}", i)].DurationInMilliseconds;
            }

            _landDuration = (int)icon17Actions["land"].DurationInMilliseconds;

            _progressBalls = new List<ControlNode>();
            // Stops at the first missing id, so the fly objects must be numbered without gaps
            // starting from 1.
            for (int i = 1; ; i++)
            {
                var star = parameters.GameScene.FindById<ControlNode>(string.Format("fly_object_{0}", i));
                if (star == null)
                    break;
                _progressBalls.Add(star);
            }

            _actionLauncher = new ActionLauncher(parameters.FramePulse);
        }

        /// <summary>
        /// Lights star_1..star_value and sets the tracked progress, but does not switch off any
        /// stars above value.
        /// </summary>
        public void InitProgress(int value, int size, double coins)
        {
            _currentProgress = value;
            for (int i = 1; i <= value; i++)
            {
                _machineEnvironment.SlotScene.FindById<ControlNode>(string.Format("star_{0}", i)).PostStateMachineEvent("star_on");
            }

            _valueTxt.TextRenderer.Text = $"{value}/{size}";
            _coinsTxt.TextRenderer.Text = coins.ToCommaSeparatedString();
        }

        /// <summary>
        /// value is the new total, size is the bar length and icons are the reel positions that
        /// feed the bar. The actions run strictly in the order they are added below.
        /// </summary>
        public Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons)
        {
            _animEntities.Clear();

            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

            actions.Add(new FuncIntervalAction(() =>
            {
                _coinsTxt.TextRenderer.Text = coins.ToCommaSeparatedString();
            }));
            actions.Add(new FuncIntervalAction(() => _coinsIcon.PostStateMachineEvent("anim")));

            AbstractIntervalAction resetAction = null;
            // Popup and skip messages are sent only when at least one icon contributes.
            if (icons.Count > 0)
            {
                actions.Add(new FuncIntervalAction(() => _eventAggregator.SendMessageAsync(new PopupIsOpened())));
                if (_isSkipEnabled)
                {
                    actions.Add(new FuncIntervalAction(() => _eventAggregator.SendMessageAsync<Enabled>()));
                    // Created here but appended last, so Disabled is sent only after the icon stop
                    // actions and the prize reset.
                    resetAction = new FuncIntervalAction(() => _eventAggregator.SendMessage<Disabled>());
                }
            }

            // These two calls never both act: the first needs icons and the second needs none.
            // Either may raise value before the later steps use it.
            CorrectCurrentValue(icons, ref value);
            CorrectCurrentProgress(icons, value, size, coins);

            // The symbol 17 sequence is built before the regular batches and advances
            // _currentProgress, so the regular targets continue after its stars.
            if (icons.Exists(icon => icon.DrawableIndex == 17))
            {
                actions.Add(MakeLadySamSequenceAction(value, size, icons));
            }

            actions.Add(MakeProgressItemsAction(value, size, icons));

            actions.Add(new FuncIntervalAction(() =>
            {
                _valueTxt.TextRenderer.Text = $"{value}/{size}";
            }));

            // When the bar fills, the win animation gets its full enter duration, then all stars
            // are switched off at play time and the prize "win" event is awaited.
            if (value == size)
            {
                actions.Add(new ParallelInterval(
                    new EmptyIntervalAction(_winProgressAnimItem.StateMachine.FindStateById("anim").EnterAction.DurationInMilliseconds),
                    new FuncIntervalAction(() => _winProgressAnimItem.PostStateMachineEventAsync("anim"))
                ));
                actions.Add(new FuncIntervalAction(() => _winProgressAnimItem.PostStateMachineEventAsync("default")));
                actions.Add(new FuncIntervalAction(() => ResetProgressiveIcons(size)));
                actions.Add(_prize.PostStateMachineEventAndWait("win"));
            }
            else if (icons.Count > 0)
            {
                actions.Add(new FuncIntervalAction(() => _progressAnimItem.PostStateMachineEvent("default")));
                actions.Add(new FuncIntervalAction(() => _progressAnimItem.PostStateMachineEvent("anim")));
            }

            // Non-null only when skip is enabled and icons exist. By now _animEntities is filled,
            // because GetFlyBallAction added the entities while MakeProgressItemsAction was
            // building.
            if (resetAction != null)
            {
                actions.AddRange(_animEntities.Select(entity => ProgressPanelHelper.StopIconAction(_machineEnvironment, entity)));
                actions.Add(new FuncIntervalAction(() => _prize.PostStateMachineEvent("default")));
                actions.Add(resetAction);
            }

            return _actionLauncher.StartActionsAsync(actions);
        }

        /// <summary>
        /// Plays wild, land and stars on the entity at reel 2 of symbol 17's row, flies starsCount
        /// stars one after another from its placeholder, then plays collapse.
        /// </summary>
        private AbstractIntervalAction MakeLadySamSequenceAction(int value, int size, List<IconIndex> icons)
        {
            // Symbol 17 is looked up only on reel index 2 of the stop response.
            var ladyLine = GetLadyRowIndex();
            var ladyIcon = icons.Find(item => item.DrawableIndex == 17);
            var ladyEntity = _machineEnvironment.ReelEngine.GetStopedEntity(2, ladyLine);
            var ladyActions = new List<AbstractIntervalAction>();

            var starsCount = CalculateLadyItemsCount(value, size, icons);
            // For example, 10 stars give 200 ms each, which is below the cap and is kept.
            _flyItemTime = TOTAL_FLY_OBJECTS_TIME / (starsCount);
            if (_flyItemTime > FLY_OBJECT_TIME)
            {
                _flyItemTime = FLY_OBJECT_TIME;
            }

            for (int i = 0; i < starsCount; i++)
            {
                var star = _progressBalls[i];
                // With size 50 and progress 50, the target is 51, which wraps to star_1.
                var targetId = _currentProgress + 1;
                if (targetId > size)
                    targetId -= size;

                ladyActions.Add(GetLadySamProgressiveAction(ladyIcon, star, targetId));

                _currentProgress++;
            }

            // Both inserts go before the final star: the second insert lands after the first
            // because Count grew, so "default" then "anim" replay just before the last flight.
            ladyActions.Insert(ladyActions.Count - 1, new FuncIntervalAction(() => _progressAnimItem.PostStateMachineEvent("default")));
            ladyActions.Insert(ladyActions.Count - 1, new FuncIntervalAction(() => _progressAnimItem.PostStateMachineEvent("anim")));

            var sequenceList = new List<AbstractIntervalAction>();
            sequenceList.Add(new FuncIntervalAction(() => _progressAnimItem.PostStateMachineEvent("default")));
            sequenceList.Add(new FuncIntervalAction(() => _progressAnimItem.PostStateMachineEvent("anim")));

            // The wild wait is trimmed by 10 ms when it is longer than 10 ms (800 becomes 790), so
            // the next step starts just before the animation ends; land is always trimmed by 10
            // ms.
            sequenceList.Add(new ParallelInterval(
                new FuncIntervalAction(() => _machineEnvironment.ReelEngine.StartAnimation(ladyEntity, string.Format("wild{0}", ladyLine))),
                new EmptyIntervalAction(_wildDuration[ladyLine] > 10 ? _wildDuration[ladyLine] - 10 : _wildDuration[ladyLine])
            ));
            sequenceList.Add(new ParallelInterval(
                new FuncIntervalAction(() => _machineEnvironment.ReelEngine.StartAnimation(ladyEntity, "land")),
                new EmptyIntervalAction(_landDuration - 10)
            ));
            sequenceList.Add(new FuncIntervalAction(() => _machineEnvironment.ReelEngine.StartAnimation(ladyEntity, "stars")));
            sequenceList.Add(new EmptyIntervalAction(START_FLY_ITEMS_DELAY));

            sequenceList.Add(new SequenceInterval(ladyActions));

            sequenceList.Add(new EmptyIntervalAction(START_FLY_ITEMS_DELAY));
            sequenceList.Add(new ParallelInterval(
                new FuncIntervalAction(() => _machineEnvironment.ReelEngine.StartAnimation(ladyEntity, string.Format("collapse_{0}", ladyLine))),
                new EmptyIntervalAction(_collapseDuration[ladyLine])
            ));

            return new SequenceInterval(sequenceList);
        }

        /// <summary>
        /// Splits the icons into batches of at most the pool size. Each batch flies in parallel and
        /// is followed by a counter text update. A symbol 17 entry still uses up a pool index j, so
        /// that batch has one star fewer.
        /// </summary>
        private AbstractIntervalAction MakeProgressItemsAction(int value, int size, List<IconIndex> icons)
        {
            var sequenceList = new List<AbstractIntervalAction>();
            for (int i = 0; i < icons.Count;)
            {
                var parralelList = new List<AbstractIntervalAction>();

                for (int j = 0; j < _progressBalls.Count && i < icons.Count; j++, i++)
                {
                    var icon = icons[i];

                    if (icon.DrawableIndex == 17)
                        continue;

                    var star = _progressBalls[j];
                    var targetId = _currentProgress + 1;
                    if (targetId > size)
                        targetId -= size;

                    parralelList.Add(GetFlyBallAction(icon, star, targetId));
                    _currentProgress++;
                }

                // This is the counter shown after the batch. For example, with value 12 and two
                // batches of 4 stars, the first batch reads 8/size. It is captured per batch, so every
                // closure keeps its own number.
                var step = value - icons.Skip(i).Count(icon => icon.DrawableIndex != 17);
                sequenceList.Add(new ParallelInterval(parralelList));
                sequenceList.Add(new FuncIntervalAction(() => _valueTxt.TextRenderer.Text = $"{step}/{size}"));
            }

            // No icons means no batches, so a zero-length action is returned.
            if (sequenceList.Count == 0)
            {
                return new EmptyIntervalAction(0);
            }

            return new SequenceInterval(sequenceList);
        }

        /// <summary>
        /// When icons exist but value equals the tracked progress, value is raised by the regular
        /// icon count plus 5 if symbol 17 is present. For example, 20 with 3 regular icons and
        /// symbol 17 becomes 28.
        /// </summary>
        private void CorrectCurrentValue(List<IconIndex> icons, ref int value)
        {
            // fail safe code not to show 55/50
            if (icons.Count > 0 && value == _currentProgress)
            {
                var count = icons.Count(icon => icon.DrawableIndex != 17);

                if (icons.Exists(icon => icon.DrawableIndex == 17))
                {
                    value += 5;
                }

                value += count;
            }
        }

        /// <summary>
        /// Lights star_(progress+1)..star_value at once, writes both texts and syncs
        /// _currentProgress. If value is below progress the loop is skipped, but progress is still
        /// set to value.
        /// </summary>
        private void CorrectCurrentProgress(List<IconIndex> icons, int value, int size, double coins)
        {
            // fail safe code to correct current progress in case of animation skiping to not break the sequence
            if (icons.Count == 0 && value != _currentProgress)
            {
                for (int i = _currentProgress + 1; i <= value; i++)
                {
                    var star = _machineEnvironment.SlotScene.FindById<ControlNode>($"star_{i}");
                    if (star != null && star.GetActiveStateId() != "star_on")
                    {
                        star.PostStateMachineEvent("star_on");
                    }
                }
                
                _valueTxt.TextRenderer.Text = $"{value}/{size}";
                _coinsTxt.TextRenderer.Text = coins.ToCommaSeparatedString();

                _currentProgress = value;
            }
        }

        /// <summary>
        /// First branch: size − progress + regular count, capped at the pool size. For example,
        /// size 50, progress 45, count 2 and a pool of 10 give 7. After a reset, or when progress
        /// has reached size, it returns value − progress − count instead, so progress 0, value 9
        /// and count 2 give 7.
        /// </summary>
        private int CalculateLadyItemsCount(int value, int size, List<IconIndex> icons)
        {
            var maxPosition = _progressBalls.Count;
            var count = icons.Count(icon => icon.DrawableIndex != 17);

            if (_currentProgress < size && !_isReseted)
            {
                if (size - _currentProgress + count >= maxPosition)
                {
                    return maxPosition;
                }

                return size - _currentProgress + count;
            }
            else
            {
                _isReseted = false;
                return value - _currentProgress - count;
            }
        }

        /// <summary>
        /// Runs inside the action list at play time, after the win animation, so the bar empties
        /// visually only when that step is reached.
        /// </summary>
        private void ResetProgressiveIcons(int progressSize)
        {
            _currentProgress = 0;
            _isReseted = true;
            for (int i = 1; i <= progressSize; i++)
            {
                _machineEnvironment.SlotScene.FindById<ControlNode>($"star_{i}").PostStateMachineEvent("star_off");
            }
        }

        public void SetActive(bool isEnable)
        {
            _panel.PostStateMachineEvent(isEnable ? "on" : "off");
        }

        /// <summary>
        /// A missing entity yields a zero-length action and is not tracked. Otherwise the icon
        /// action runs alongside the delayed star appearance and the symbol swap. The star then
        /// flies for 512 ms while shrinking from 1 to 0.25, lights its target and plays the add
        /// sound.
        /// </summary>
        private AbstractIntervalAction GetFlyBallAction(IconIndex icon, ControlNode progressBall, int targetId)
        {
            var entity = _machineEnvironment.ReelEngine.GetStopedEntity(icon.Reel, icon.Line);
            if (entity == null)
            {
                return new EmptyIntervalAction(0);
            }

            _animEntities.Add(entity);

            var targetStar = _machineEnvironment.SlotScene.FindById<ControlNode>($"star_{targetId}");
            return new SequenceInterval(
                new ParallelInterval(
                    GetIconAction(entity),
                    new SequenceInterval(
                        new EmptyIntervalAction(DELAY_BEFORE_ADDING_STAR_TO_FLY),
                        new FuncIntervalAction(() =>
                        {
                            progressBall.TransformModel.Position = _machineEnvironment.ReelEngine.GetIconMiddlePosition(entity);
                            progressBall.TransformModel.Scale = new Vector2D(1, 1);
                            progressBall.PostStateMachineEvent("star");
                        }),
                        new EmptyIntervalAction(DELAY_BEFORE_TRANSITION_TO_ICON_13),
                        new FuncIntervalAction(() =>
                        {
                            // Replaces the entity's DrawableIndex component with 13 while it stays
                            // on the reel.
                            entity.Set(_machineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex), 13);
                        })
                 )),
                new ParallelInterval(
                    GetFlyAction(progressBall, targetStar, FLY_OBJECT_TIME),
                    new ScaleAction(progressBall, FLY_OBJECT_TIME, new Vector2D(1, 1), new Vector2D(0.25f, 0.25f))
                ),
                new FuncIntervalAction(() => progressBall.PostStateMachineEvent("default")),
                new FuncIntervalAction(() => targetStar.PostStateMachineEvent("star_on")),
                new FuncIntervalAction(() => targetStar.PostStateMachineEvent("star_add")),
                new FuncIntervalAction(() => _soundAddObject.PostStateMachineEvent("default")),
                new FuncIntervalAction(() => _soundAddObject.PostStateMachineEvent("play"))
            );
        }

        /// <summary>
        /// The star starts at the symbol 17 placeholder. It grows from 0.25 to 1 during the first
        /// 30% of the flight and shrinks during the remaining 70%, so a 250 ms flight splits into
        /// 75 ms and 175 ms.
        /// </summary>
        private AbstractIntervalAction GetLadySamProgressiveAction(IconIndex icon, ControlNode progressBall, int targetId)
        {
            // Copied so that each closure writes the target number of its own star.
            var currValue = targetId;
            var targetStar = _machineEnvironment.SlotScene.FindById<ControlNode>($"star_{targetId}");
            return new SequenceInterval(
                    new FuncIntervalAction(() => progressBall.TransformModel.Position = GetGirlHolderPosition(icon.Reel, icon.Line)),
                    new FuncIntervalAction(() => progressBall.PostStateMachineEvent("star")),
                    new ParallelInterval(
                        GetFlyAction(progressBall, targetStar, _flyItemTime),
                        new SequenceInterval(
                            new ScaleAction(progressBall, _flyItemTime * 0.3f, new Vector2D(0.25f, 0.25f), new Vector2D(1, 1)),
                            new ScaleAction(progressBall, _flyItemTime * 0.7f, new Vector2D(1, 1), new Vector2D(0.25f, 0.25f))
                        )
                    ),
                    new FuncIntervalAction(() => progressBall.PostStateMachineEvent("default")),
                    new FuncIntervalAction(() => targetStar.PostStateMachineEvent("star_on")),
                    new FuncIntervalAction(() => targetStar.PostStateMachineEvent("star_add")),
                    new FuncIntervalAction(() => _soundAddObject.PostStateMachineEvent("default")),
                    new FuncIntervalAction(() => _soundAddObject.PostStateMachineEvent("play")),
                    new FuncIntervalAction(() => _valueTxt.TextRenderer.Text = $"{currValue}/50")
            );
        }

        /// <summary>
        /// Moves linearly toward the target node; the float duration is truncated to whole
        /// milliseconds.
        /// </summary>
        private AbstractIntervalAction GetFlyAction(ControlNode flyObject, ControlNode targetObject, float duration)
        {
            var moveAction = new MoveToObjectV3(flyObject, targetObject);

            moveAction.DurationInMilliseconds = (int)duration;

            return moveAction.WithInterpolateFunction(Vector2D.LinearInterpolation);
        }

        /// <summary>
        /// The X position is the holder offset plus reel × symbol width plus the placeholder
        /// offset; the Y position is the holder offset plus one symbol height plus the placeholder
        /// offset.
        /// </summary>
        private Vector2D GetGirlHolderPosition(int reel, int line)
        {
            return new Vector2D(
                _iconsOffset.X + _iconSize.X * reel + _girlOffset.X,
                _iconsOffset.Y + _iconSize.Y + _girlOffset.Y
            );
        }

        protected AbstractIntervalAction GetIconAction(Entity entity)
        {
            return ProgressPanelHelper.GetStartIconAction(_machineEnvironment, entity);
        }

        /// <summary>
        /// Reads the view reels of the Stop state's current response, so it depends on that
        /// response being set for this spin.
        /// </summary>
        private int GetLadyRowIndex()
        {
            return _stateMachine.Stop.CurrentResponse.ViewReels[2].IndexOf(17);
        }

        /// <summary>
        /// Progress was already advanced when the actions were built, so the tracked count does not
        /// depend on the skipped animations finishing.
        /// </summary>
        public void Skip()
        {
            _actionLauncher.End();
            _machineEnvironment.ReelEngine.StopAllAnimations();
        }
    }
}
