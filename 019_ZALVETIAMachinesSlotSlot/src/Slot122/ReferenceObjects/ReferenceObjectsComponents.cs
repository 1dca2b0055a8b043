/*
 * Runs a flying animation between a position on the first reel engine and a position on the
 * second. ProcessEnvironment caches each engine's symbol size and the position of its scene node
 * "slot_{i}". It then builds the activator from the first child of the "exp_fly" node, plus a
 * movable render node that is placed under "exp_fly_holder" and also added to the tickable tree.
 * StartAnimation and StopAnimation turn reel numbers into scene positions and pass them to the
 * activator, so ProcessEnvironment must run before either is called.
 */
using ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.ReferenceObjects
{
    internal class ReferenceAnimationNameConvention : AnimationNameConvention
    {
        public override string GetStartStateName()
        {
            return "anim";
        }
    }

    internal class Slot122FliyngAnimationComponent : EnvironmentComponent
    {
        private TickableObject _tickable;
        private GameComponent _slotScene;
        private Slot122ReferenceObjectActivator _activator;

        private Vector2D[] _symbolsSizes;
        private Vector2D[] _slotsPositios;

        private string _flyingAnimationObjectId = "exp_fly";
        private const string FlyingAnimationContainerId = "exp_fly_holder";

        public override void  ProcessEnvironment()
        {
            _tickable = MachineEnvironment.Tickable;
            _slotScene = MachineEnvironment.SlotScene;

            // The environment must be a MultiEngineMachineEnvironment; with any other type `as`
            // yields null and the next line throws.
            var env = MachineEnvironment as MultiEngineMachineEnvironment;

            _symbolsSizes = new Vector2D[env.EnginesCount];
            _slotsPositios = new Vector2D[env.EnginesCount];

            for (int i = 0; i < env.EnginesCount; i++)
            {
                _symbolsSizes[i] = env.MultiReelEngines.ReelEngines[i].ReelConfig.SymbolSize;
                // Each engine's origin is the position of the scene node named slot_0, slot_1 and
                // so on, found by breadth-first search.
                _slotsPositios[i] = _slotScene.BfSearch<AbstractNode>($"slot_{i}").TransformModel.Position;
            }

            _activator = CreateFeatureActivator();
        }

        private Slot122ReferenceObjectActivator CreateFeatureActivator()
        {
            var nameConvention = new ReferenceAnimationNameConvention();

            // The animation is the first child of exp_fly, switched to non-premultiplied alpha
            // blending before it is handed to the activator.
            var animationNode = _slotScene.BfSearch<ControlNode>(_flyingAnimationObjectId).GetChildren()[0] as RenderStatesNode;
            animationNode.RenderStates.BlendState = animationNode.Game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
            var movableRenderNode = new MovableReferenceRenderNode(MachineEnvironment.Game);

            var holderObject = _slotScene.BfSearch<ControlNode>(FlyingAnimationContainerId);
            var holderObjectPosition = holderObject.TransformModel.Position;
            // The render node draws under the holder and gets its updates from the tickable tree,
            // so it needs both parents.
            holderObject.AddChild(movableRenderNode);
            _tickable.AddChild(movableRenderNode);

            return new Slot122ReferenceObjectActivator(animationNode, nameConvention, movableRenderNode, holderObjectPosition);
        }

        public void StartAnimation(int startReel, int EndReel)
        {
            // The start position is always worked out on engine 0 and the end position on engine
            // 1.
            _activator.Start(ReelToPosition(startReel, 0), ReelToPosition(EndReel, 1), 400);
        }

        public void StopAnimation(int startReel, int EndReel)
        {
            _activator.Stop(ReelToPosition(startReel, 0), ReelToPosition(EndReel, 1));
        }

        /// <summary>
        /// x is the engine origin's X plus the symbol width times the reel number, and Y stays the
        /// origin's Y. For example, origin (100, 50), width 120 and reel 3 give (460, 50).
        /// </summary>
        private Vector2D ReelToPosition(int reel, int engineId)
        {
            var holderPosition = _slotsPositios[engineId];
            var offset = _symbolsSizes[engineId].X * (reel);
            return new Vector2D(holderPosition.X + offset, holderPosition.Y);
        }
    }
}
