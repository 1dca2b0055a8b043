/*
 * Drives bug icons in a scene through state-machine events, looking up scene objects by id and by
 * numbered patterns and keying every list by icon position. Initialize fills the lists, the sound
 * object and the action activator, so it has to run before the other methods, which index those
 * lists directly. The show, hide, move, change and leave calls post one event per position.
 * ShowAdditionalAnimation builds timed fly-to-nest moves that run in parallel on the activator and
 * end by posting the move event to the matching bug.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using SceneObject = Evtero.Scene.V2.SceneObject;
using static Evtero.Ext.SceneObjectExtensions;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Bugs
{
    internal class FlyingBugsController : IMovableIconsController, IDisposable
    {
        private const string LighterStartPointId = "lighter_start_point";
        private const string ExplosionAnimationId = "explosion";

        private readonly SceneObject _scene;
        /// <summary>
        /// Indexed by the same position as _bugs, so the fly, nest and bug lists are read as
        /// parallel.
        /// </summary>
        private IList<SceneObject> _bugsFly = new List<SceneObject>();
        private IList<SceneObject> _bugsOff = new List<SceneObject>();
        private IList<SceneObject> _bugsNest = new List<SceneObject>();

        private SceneObject _lighterPoint;
        private SceneObject _bugSound;

        /// <summary>
        /// Empty until Initialize replaces it, so any position lookup before then throws.
        /// </summary>
        private IList<SceneObject> _bugs = new List<SceneObject>();
        private ActionActivator _actionActivator;
        private readonly IMovableIconsNameConvention _nameConvention;
        private readonly int _flyDuration;

        public FlyingBugsController(
            SceneObject scene,
            IMovableIconsNameConvention nameConvention, 
            int flyDuration)
        {
            _scene = scene;
            _flyDuration = flyDuration;
            _nameConvention = nameConvention;
        }

        public void Initialize()
        {
            var bugsHolder = _scene.FindById(_nameConvention.IconsHolderId);
            _bugs = bugsHolder.FindAllByPattern(_nameConvention.IconPattern);
            _bugsOff = bugsHolder.FindAllByPattern("bug_off_{0}");
            _bugsFly = _scene.FindAllByPattern("fly_{0}");
            _bugsNest = _scene.FindAllByPattern("nest_{0}");
            _lighterPoint = _scene.FindById(LighterStartPointId);
            _bugSound = bugsHolder.FindById(_nameConvention.IconSoundId);
            // Runs actions on the scene's frame pulse; ShowAdditionalAnimation, StopMoveAnimations
            // and Dispose all use this one instance.
            _actionActivator = new ActionActivator(_scene.FramePulse, null);
        }

        public void ShowIconsOnPosition(IList<int> positions)
        {
            for (var i = 0; i < positions.Count; i++)
            {
                _bugs[positions[i]].PostStateMachineEvent(_nameConvention.ActiveIconStateId);
            }
        }

        public void HideIconOnPosition(int position)
        {
            _bugs[position].PostStateMachineEvent(_nameConvention.InactiveIconStateId);
        }

        public void ShowMoveAnimation(int position)
        {
            _bugs[position].PostStateMachineEvent(_nameConvention.IconMoveAnimationId);
        }

        public void ShowChangeAnimation(ReplaceableIcon icon)
        {
            // Icon id 2 gets the explosion event; every other id gets the convention's change
            // event.
            _bugs[icon.Position].PostStateMachineEvent(icon.IconId == 2 ? ExplosionAnimationId : _nameConvention.ChangeAnimationId);
        }

        public void ShowLeaveAnimation(IList<int> positions)
        {
            for (var i = 0; i < positions.Count; i++)
            {
                var position = positions[i];
                _bugs[position].PostStateMachineEvent(_nameConvention.InactiveIconStateId);
                // Only positions 0 to 4 also animate a bug-off object: position 3 gives offset 0
                // and index 3, while position 7 gives offset 1 and posts nothing beyond the
                // inactive event.
                var offset = position / 5;
                
                if (offset == 0)
                {
                    var index = position % 5;
                    _bugsOff[index].PostStateMachineEvent(_nameConvention.IconMoveAnimationId);
                }
            }
        }

        public void ShowAdditionalAnimation(IList<int> positions)
        {
            if (positions.Count > 0)
            {
                _bugSound.PostStateMachineEvent(_nameConvention.IconMoveAnimationId);
            }

            var actions = new List<AbstractIntervalAction>();
            
            foreach (int position in positions)
            {
                actions.Add(GetBugFlyAction(position));
            }

            // A new parallel group replaces the activator's previous action; an empty positions
            // list gives a group with no actions.
            _actionActivator.Action = new ParallelInterval(actions);
            _actionActivator.Start();
        }

        /// <summary>
        /// Moves fly_{index} from the lighter start point to nest_{index} with linear timing over
        /// _flyDuration milliseconds. It shows the object when the move begins, and when the move
        /// is done it hides it and posts the move event to the bug at the same index.
        /// </summary>
        private AbstractIntervalAction GetBugFlyAction(int index)
        {
            var flyObject = _bugsFly[index];

            var action = new Evtero.Ext.MoveFromToObjectAction(flyObject, _lighterPoint, _bugsNest[index])
            {
                TimeFunction = t => t,
                InterpolateFunction = Vector2D.LinearInterpolationDelegate,
                DurationInMilliseconds = _flyDuration
            };

            action.Beginning += () =>
            {
                flyObject.PostStateMachineEvent("show");
            };

            action.Done += () =>
            {
                flyObject.PostStateMachineEvent("hide");
                _bugs[index].PostStateMachineEvent(_nameConvention.IconMoveAnimationId);
            };

            return action;
        }

        public void StopMoveAnimations()
        {
            _actionActivator.End();
        }

        public Task PlayChangeSoundAsync()
        {
            return _bugSound.PostStateMachineEventAsync("play");
        }

        public void Dispose()
        {
            // The null-conditional lets Dispose run even when Initialize was never called.
            _actionActivator?.Stop();
        }
    }
}
