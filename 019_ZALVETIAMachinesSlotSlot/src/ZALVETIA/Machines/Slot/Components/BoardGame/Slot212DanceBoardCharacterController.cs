/*
 * Drives a dance-board character. MoveForwardAsync raises its draw order, plays the backlight
 * highlight and clears the starting point's upgrade flag. It then builds one parallel step per
 * path segment and restores the draw order after the character reaches the last point. Each step
 * moves the character with perspective scaling, plays the move sound, highlights the next point
 * and updates CurrentPosition. WinAsync plays the win indication for the point the character
 * stands on.
 */
using System;
using ZALVETIA.Machines.Slot.Components.DrawOrder;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    public class Slot212DanceBoardCharacterController : DanceBoardCharacterControllerBase
    {
        private readonly IDanceBoardWinIndicationProvider _winIndicator;
        private readonly ControlNode _characterBackLight;
        private readonly ControlNode _moveSound;
        private readonly int _moveDuration;
        private readonly IDrawOrderController _drawOrderController;

        public Slot212DanceBoardCharacterController(int id, AbstractNode characterObject, IDanceBoardMapController map, IDanceBoardConfig config, IDanceBoardWinIndicationProvider winIndicator, int currentPosition, ControlNode characterBackLight, ControlNode moveSound, int moveDuration = 500) : base(id, characterObject, map, config, currentPosition)
        {
            _winIndicator = winIndicator;
            _characterBackLight = characterBackLight;
            _moveSound = moveSound;
            _moveDuration = moveDuration;
            _drawOrderController = new DrawOrderController(characterObject, 999);
        }

        protected virtual AbstractIntervalAction GetHighlightAction()
        {
            return _characterBackLight.PostStateMachineEventAndWait("anim");
        }

        public override async Task MoveForwardAsync(int stepsCount)
        {
            _drawOrderController.BringToFront();
            // The loop below starts at 1, so path[0] is taken as the starting point. A path of
            // three points builds two move steps.
            var path = Map.GetPath(CurrentPosition.Index, stepsCount);

            var target = path.Last();

            var actions = new List<AbstractIntervalAction>();
            actions.Add(GetHighlightAction());
            // Runs before any movement and clears the upgrade flag of the point being left.
            actions.Add(new FuncIntervalAction(()=>
            {
                CurrentPosition.IsUpgraded = false;
            }, doActionOnEnd: false));

            var currentPoint = CurrentPosition;
            for (int i = 1; i < path.Count; i++)
            {
                var nextPoint = path[i];
                actions.Add(CreateMoveAction(currentPoint, nextPoint));
                currentPoint = nextPoint;
            }
            await CharacterObject.StartActionAsync(new SequenceInterval(actions));
            // The steps already set CurrentPosition at each point, so this final assignment sets
            // the target again and rescales the character there.
            CurrentPosition = target;
            _drawOrderController.ReturnToBack();
        }

        /// <summary>The board's win indication of the point the character stands on (its feature, upgraded or not).</summary>
        public override Task WinAsync()
        {
            return CharacterObject.StartActionAsync(_winIndicator.GetWinAction(CurrentPosition.FeatureType, CurrentPosition.IsUpgraded));
        }

        public override IDanceBoardPointController CurrentPosition
        {
            get { return base.CurrentPosition; }
            // Scale is recomputed from the character's current transform position through the
            // map's perspective scale each time the position changes.
            protected set
            {
                base.CurrentPosition = value;
                CharacterTransformModel.Scale = Map.GetPerspectiveScale(CharacterTransformModel.Position);

            }
        }

        private AbstractIntervalAction CreateMoveAction(IDanceBoardPointController currentPoint, IDanceBoardPointController nextPoint)
        {
            var direction = Map.IsPointForward(currentPoint.Index, nextPoint.Index);

            var moveAction = GetMoveAction(direction);

            // Each frame of the move rescales the character for its interpolated position, so the
            // size changes smoothly between points.
            var positionAction = new MoveToObjectV3(CharacterObject, nextPoint.Pivot).WithInterpolateFunction(Evtero.Vector2D.LinearInterpolationDelegate).WithDuration(_moveDuration).WithAction(p =>
            {
                CharacterObject.TransformModel.Scale = Map.GetPerspectiveScale(p);
                
            });
            
          // The move animation for the direction runs alongside the sequence of sound, highlight
          // on, move, position update and highlight off.
          return new ParallelInterval(moveAction, 
              new SequenceInterval(
                new FuncIntervalAction(PlayMoveSound, doActionOnEnd: false),
                nextPoint.GetHighlightAction(true),
                  positionAction,
                  new FuncIntervalAction(() =>
                  {
                      CurrentPosition = nextPoint;
                  }, doActionOnEnd: false), 
                  nextPoint.GetHighlightAction(false)));
        }

        private void PlayMoveSound()
        {
            _moveSound.PostStateMachineEvent("move");
        }
    }
}
