/*
 * Creates and exposes the flying bat animation. ProcessEnvironment takes the tickable root and the
 * slot scene from the environment and builds a Slot122ReferenceBatActivator, so it must run before
 * StartAnimation or StopAnimation. The bat is the first child of the flying_bat node and is drawn
 * with non-premultiplied alpha blending. Its own position becomes the activator's offset.
 * StartAnimation uses a fixed move duration of 1000 and the shared start and end bat scales.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122.ReferenceObjects;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.ReferenceObjects
{
    internal class ReferenceBatAnimationNameConvention : AnimationNameConvention
    {
        public override string GetStartStateName() { return "bat_fly"; }
    }

    internal class Slot122ReferenceFlyingBatComponent : EnvironmentComponent
    {
        private TickableObject _tickable;
        private GameComponent _slotScene;

        private const string FlyingBatContainerId = "flying_bat_holder";          

        private Slot122ReferenceBatActivator _activator;
                 

        private string _flyingAnimationObjectId = "flying_bat";
        
        public override void ProcessEnvironment()
        {
            _tickable = MachineEnvironment.Tickable;
            _slotScene = MachineEnvironment.SlotScene;
            _activator = CreateReferenceBatActivator();
        }

        private Slot122ReferenceBatActivator CreateReferenceBatActivator()
        {
            var animationNameConvention = new ReferenceBatAnimationNameConvention();
            // Assumes this node has at least one child and that the first child is a
            // RenderStatesNode.
            var flyingAnimationObject = _slotScene.BfSearch<ControlNode>(_flyingAnimationObjectId).GetChildren()[0] as RenderStatesNode;
            flyingAnimationObject.RenderStates.BlendState = flyingAnimationObject.Game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
            // Read before the activator reparents the object. It is subtracted from every flight
            // position, so flight coordinates are taken relative to where the bat was placed.
            var objectOffsetPosition = flyingAnimationObject.TransformModel.Position;
            var hierarchyObject = _slotScene.BfSearch<AbstractNode>(FlyingBatContainerId);
            var render = new Slot122ReferenceRenderObjectWithScaleAndBezierMoving(MachineEnvironment.Game);
            hierarchyObject.AddChild(render);
            _tickable.AddChild(render);
            return new Slot122ReferenceBatActivator(flyingAnimationObject, animationNameConvention, render, objectOffsetPosition);
        }

        public void StartAnimation(Vector2D startPos,Vector2D middlePos, Vector2D endPos, float scaleDuration)
        {
            _activator.Start(startPos, middlePos, endPos, 1000, Slot122Helper.StartBatScale, Slot122Helper.EndBatScale, scaleDuration);
        }

        public void StopAnimation(Vector2D startPos, Vector2D middlePos, Vector2D endPos)
        {
            // Must get the same start and middle positions as StartAnimation for the flight to be
            // found; matching uses only those two.
            _activator.Stop(startPos, middlePos, endPos);
        }      
    }
}
