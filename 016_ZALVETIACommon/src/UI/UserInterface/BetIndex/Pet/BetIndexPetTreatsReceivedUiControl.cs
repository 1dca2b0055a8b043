/*
 * Flies a treats animation from a world start point to an end node along a quadratic Bézier curve
 * while the treats machine plays its complete state. OnInitialize stores the treats node's
 * starting local position as an offset. Each ShowAsync call resets the positions, installs an
 * event filter that invokes the outro callback on "finishTreatsAnim", and times the move to the
 * complete state's enter-action duration. InitializeComponents must have found both nodes before
 * either of those runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Spine4;
using Slots.Common.Helpers;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common;
using Evtero.Events.Filters;

namespace ZALVETIA.Common.UI.UserInterface.BetIndex.Pet
{
    [SceneResource("BetIndex/Pet/treatsReceived.object")]
    public class BetIndexPetTreatsReceivedUiControl : UiControl
    {

        public static class States
		{
			public const string Empty = "empty";
            public const string Play = "play";
            public const string Intro = "intro";
            public const string Idle = "idle";
            public const string Outro = "outro";
            public const string Complete = "complete";
		}

        /// <summary>
        /// Added to the start offset to form the curve's control point: with a start offset of (10,
        /// 20) the control point is (410, 70).
        /// </summary>
        private readonly Vector2D _bezierMiddlePositionOffset = new Vector2D(400, 50);

        /// <summary>
        /// Read once in OnInitialize, before any ShowAsync call moves the node, and used as the
        /// start of every flight.
        /// </summary>
        private Vector2D _treatsStartOffset;
        protected ControlNode _betIndexTreatsFX;
        protected ControlNode _treatsStates;

        public BetIndexPetTreatsReceivedUiControl(AbstractNode rootNode): base(rootNode)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Needs _treatsStates to be assigned by InitializeComponents before this point.
            _treatsStartOffset = new Vector2D(_treatsStates.TransformModel.Position);
        }

        public Task ShowAsync(Vector2D start, AbstractNode end, Action outro, CancellationToken token)
        {
            // Both positions are reset first so the end position left by a previous call does not
            // carry into this one.
            TransformModel.Position = Vector2D.Zero;
            _treatsStates.TransformModel.Position = _treatsStartOffset;

            // Clearing removes every filter on the node, including filters from earlier calls, so
            // only the latest outro callback fires; a null outro is skipped by the
            // null-conditional call.
            _treatsStates.EventFilters.Clear();
            _treatsStates.EventFilters.Add(new EventFilterByEventName("finishTreatsAnim", () =>
            {
                outro?.Invoke();
            }));

            // The move lasts as long as the complete state's enter action, so the flight and the
            // state animation run for the same time; the id string matches States.Complete.
            int duration = (int)_treatsStates.StateMachine.FindStateById("complete").EnterAction
                .DurationInMilliseconds;

            // The control itself is placed at the converted start point, while the treats node
            // moves inside it from _treatsStartOffset.
            TransformModel.Position = base.CalculateWorldToLocal(start);

            Vector2D controlPoint = new Vector2D(_bezierMiddlePositionOffset.X + _treatsStartOffset.X,
                _bezierMiddlePositionOffset.Y + _treatsStartOffset.Y);
            // The offset is added to the end node's world position before conversion and again to
            // the converted result: with offset (10, 20) and the end at world (500, 300), (510,
            // 320) is converted and (10, 20) is then added.
            var endPosition = _treatsStates.CalculateWorldToLocal(new Vector2D(end.TransformModel.WorldTransform.Position.X + _treatsStartOffset.X, end.TransformModel.WorldTransform.Position.Y + _treatsStartOffset.Y));
            Vector2D endPoint = new Vector2D(endPosition.X + _treatsStartOffset.X, endPosition.Y + _treatsStartOffset.Y);

            // Posted without awaiting so the state animation runs alongside the move; the returned
            // task tracks only the Bézier motion, with token applied through WithCancellation.
            _treatsStates.PostStateMachineEvent(BetIndexPetTreatsReceivedUiControl.States.Complete );
            return _treatsStates.QuadraticBezierMoveAsync(duration, _treatsStartOffset, controlPoint, endPoint)
                .WithCancellation(token);
        }

        public void BetIndexTreatsFX_Empty()
        {
            _betIndexTreatsFX.StateMachine.SendEvent(States.Empty);
        }

        public void BetIndexTreatsFX_Play()
        {
            _betIndexTreatsFX.StateMachine.SendEvent(States.Play);
        }

        public void TreatsStates_Empty()
        {
            _treatsStates.StateMachine.SendEvent(States.Empty);
        }

        public void TreatsStates_Intro()
        {
            _treatsStates.StateMachine.SendEvent(States.Intro);
        }

        public void TreatsStates_Idle()
        {
            _treatsStates.StateMachine.SendEvent(States.Idle);
        }

        public void TreatsStates_Outro()
        {
            _treatsStates.StateMachine.SendEvent(States.Outro);
        }

        public void TreatsStates_Complete()
        {
            _treatsStates.StateMachine.SendEvent(States.Complete);
        }

        protected override void InitializeComponents()
        {
            _betIndexTreatsFX = _sceneObject.FindById<ControlNode>("betIndexTreatsFX");
            _treatsStates = _sceneObject.FindById<ControlNode>("treatsStates");
            base.InitializeComponents();
        }
    }
}
