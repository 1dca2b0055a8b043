/*
 * Draws the free spin progress track: a row of steps, reward pictures placed every few steps and a
 * final prize picture. Initialize must run first, because it finds the scene objects and readies
 * the shared wild activator. InitProgress sets every step and picture straight to its state.
 * IncrementProgress queues an animation sequence in which a magic ball flies from each triggering
 * icon to its step and lights it. Completed pictures then turn into wilds, both on the panel and
 * on the reels.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinPanelView : IProgressPanelView
    {
        private readonly HalloweenFreeSpinWildActivator _wildActivator;
        private GameEnvironment _gameEnvironment;
        private ActionLauncher _actionLauncher;
        private IEventAggregator _eventAggregator;

        private SceneObject _magicBall;
        private SceneObject _magicBallCollapse;
        private SceneObject _panel;
        private SceneObject[] _steps;
        private SceneObject[] _pictures;
        private SceneObject _prize;

        /// <summary>
        /// Steps per picture by integer division, e.g. 15 steps and 5 pictures give 3.
        /// </summary>
        private int _stepsPerPicture;

        public HalloweenFreeSpinPanelView(HalloweenFreeSpinWildActivator wildActivator, IEventAggregator eventAggregator)
        {
            _wildActivator = wildActivator;
            _eventAggregator = eventAggregator;
        }

        public void Initialize(ProgressPanelViewParameters parameters)
        {
            _gameEnvironment = parameters.MachineEnvironment;
            _actionLauncher = new ActionLauncher(parameters.FramePulse);

            _panel = parameters.GameScene.FindById<SceneObject>("fs_panel");
            // Both arrays are indexed by step and picture number in the order returned, and all
            // index arithmetic below relies on that order.
            _steps = _panel.FindAllByPattern("step_{0}").Cast<SceneObject>().ToArray();
            _pictures = _panel.FindAllByPattern("icon_{0}").Cast<SceneObject>().ToArray();
            // The last picture is the prize; GetPictureIndex never returns it, so it is never
            // turned wild. At least one picture is needed.
            _prize = _pictures[_pictures.Length - 1];
            
            _magicBall = parameters.GameScene.FindById<SceneObject>("magic_ball_fly");
            _magicBallCollapse = parameters.GameScene.FindById<SceneObject>("magic_ball_collapse");

            _stepsPerPicture = _steps.Length / _pictures.Length;

            _wildActivator.Initialize(parameters.MachineEnvironment);
        }

        public void InitProgress(int value, int size, double coins)
        {
            for (int i = 0; i < _steps.Length; ++i)
            {
                // Steps below value are lit and the rest reset, e.g. value 4 lights steps 0 to 3.
                _steps[i].PostStateMachineEvent(i < value ? "on" : "default"); 
                // Only a step that completes a picture has an index here; that picture and its
                // reel wild become wild once the step is reached.
                var pictureIndex = GetPictureIndex(i);
                if (pictureIndex >= 0)
                {
                    if (i < value)
                    {
                        _wildActivator.StaticToWild(pictureIndex);
                        _pictures[pictureIndex].PostStateMachineEvent("wild");
                    }
                    else
                    {
                        _wildActivator.StaticToDefault(pictureIndex);
                        _pictures[pictureIndex].PostStateMachineEvent("default");
                    }
                }
            }
        }

        public void Show()
        {
            _panel.PostStateMachineEvent("show");
        }

        public void Hide()
        {
            _panel.PostStateMachineEvent("hide");
            // Hiding also returns every static wild to its default state.
            _wildActivator.AllToDefault();
        }

        /// <summary>
        /// value is the new progress and icons are the symbols that earned it; icon i fills step
        /// value - icons.Count + i, e.g. value 7 with 3 icons fills steps 4, 5 and 6. The returned
        /// task ends when the whole queued sequence has played.
        /// </summary>
        public Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons)
        {
            var actions = new List<AbstractIntervalAction>
            {
                new EmptyIntervalAction(0)
            };

            for (int i = 0; icons != null && i < icons.Count; ++i)
            {
                // The opening message is queued once, before the first icon's animation, and only
                // when icons is non-empty.
                if (i == 0)
                {
                    actions.Add(new FuncIntervalAction(() =>
                    {
                        _eventAggregator.SendMessageAsync(new SlotEvents.PopupIsOpened());
                    }));
                }

                var step = value - icons.Count + i;
                // An icon with no step to fill is skipped; the final PopupIsClosed message is still sent.
                if (step < 0)
                {
                    continue;
                }

                // Without a stopped entity the flight is skipped, but the picture for the step is
                // still turned wild below.
                var entity = _gameEnvironment.ReelEngine.GetStopedEntity(icons[i].Reel, icons[i].Line);
                if (entity != null)
                {
                    actions.Add(ProgressPanelHelper.GetStartIconAction(_gameEnvironment, entity));
                    // The ball starts at the middle of the triggering icon and flies linearly to
                    // the step over 625 milliseconds.
                    actions.Add(new FuncIntervalAction(() => _magicBall.TransformModel.Position = _gameEnvironment.ReelEngine.GetIconMiddlePosition(entity)));
                    actions.Add(new FuncIntervalAction(() => _magicBall.PostStateMachineEvent("show")));

                    actions.Add(new Evtero.Ext.MoveToObject(_magicBall, _steps[step]) { DurationInMilliseconds = 625 }.WithInterpolateFunction(Vector2D.LinearInterpolation));

                    actions.Add(new FuncIntervalAction(() =>
                    {
                        // The collapse effect is placed where the ball landed; then the ball
                        // hides, the burst plays to its end and the step lights.
                        _magicBallCollapse.TransformModel.Position = _magicBall.TransformModel.Position;
                    }));
                    actions.Add(new FuncIntervalAction(() => _magicBall.PostStateMachineEvent("default")));
                    actions.Add(_magicBallCollapse.PostStateMachineEventAndWait("show"));
                    actions.Add(new FuncIntervalAction(() => _steps[step].PostStateMachineEvent("on")));
                    actions.Add(new FuncIntervalAction(() => _magicBallCollapse.PostStateMachineEvent("default")));

                    // The prize plays its animation after every step except the last one of the
                    // track.
                    if (step < _steps.Length - 1)
                    {
                        actions.Add(_prize.PostStateMachineEventAndWait("anim"));
                        actions.Add(new FuncIntervalAction(() => _prize.PostStateMachineEvent("default")));
                    }
                }

                var picture = GetPictureIndex(step);
                if (picture >= 0)
                {
                    // Reel wilds of that picture animate first, then the static copy switches to
                    // wild and the picture plays its animation to the end.
                    actions.Add(new FuncIntervalAction(() => _wildActivator.TransformToWild(picture)));
                    actions.Add(new FuncIntervalAction(() => _wildActivator.StaticToWild(picture)));
                    actions.Add(_pictures[picture].PostStateMachineEventAndWait("anim"));
                }
            }

            // A full track, with value equal to size, ends with the prize's big win animation
            // before the closing message.
            if (value == size)
            {
                actions.Add(_prize.PostStateMachineEventAndWait("big_win"));
            }

            actions.Add(new FuncIntervalAction(() =>
            {
                _eventAggregator.SendMessageAsync(new SlotEvents.PopupIsClosed());
            }));

            return _actionLauncher.StartActionsAsync(actions);
        }

        public void SetActive(bool isEnable)
        {
        }

        public void Skip()
        {
        }

        /// <summary>
        /// Maps the step that completes a picture to that picture's index and returns -1 otherwise
        /// or for the prize. With 3 steps per picture and 5 pictures, step 2 gives 0, step 5 gives
        /// 1, step 3 gives -1, and step 14 would give 4, the prize, so -1. Step 0 is excluded even
        /// when each picture has one step.
        /// </summary>
        private int GetPictureIndex(int step)
        {
            if (step > 0 && (step + 1) % _stepsPerPicture == 0)
            {
                var picture = (step + 1) / _stepsPerPicture - 1;
                if (picture >= _pictures.Length - 1)
                    return -1;
                return picture;
            }
            return -1;
        }
    }
}
