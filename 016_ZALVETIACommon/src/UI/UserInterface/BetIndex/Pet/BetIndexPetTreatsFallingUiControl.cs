/*
 * Plays the treats-falling effect at a given world position by moving this control there and
 * posting the complete event to its treats state machine. InitializeComponents must find the
 * treatsStates node before ShowAsync or the single-event methods are used.
 */
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3.Spine4;
using Evtero.Events.Filters;
using Evtero.Fsm;

namespace ZALVETIA.Common.UI.UserInterface.BetIndex.Pet
{
    [SceneResource("BetIndex/Pet/treatsFalling.object")]
    public class BetIndexPetTreatsFallingUiControl : UiControl
    {
        public static class States
        {
            public const string Empty = "empty";
            public const string Complete = "complete";
        }

        protected ControlNode _treatsStates;

        public BetIndexPetTreatsFallingUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        public Task ShowAsync(Vector2D start, CancellationToken token)
        {
            // start is a world position converted through CalculateWorldToLocal, so callers pass
            // world coordinates; the returned task follows the posted Complete event.
            TransformModel.Position = base.CalculateWorldToLocal(start);
            return _treatsStates.PostStateMachineEventAsync(States.Complete, token);
        }

        public void TreatsStates_Empty()
        {
            // Sends Empty directly to the treats machine without returning a task, unlike
            // ShowAsync.
            _treatsStates.StateMachine.SendEvent(States.Empty);
        }

        public void TreatsStates_Complete()
        {
            _treatsStates.StateMachine.SendEvent(States.Complete);
        }

        protected override void InitializeComponents()
        {
            _treatsStates = _sceneObject.FindById<ControlNode>("treatsStates");
            base.InitializeComponents();
        }
    }
}
