/*
 * Sets up and drives one feature animation for the first reel engine. ProcessEnvironment reads the
 * tickable root, the slot scene and the reel engines from a multi-engine environment, then builds
 * the activator chain, so it must run before StartFeatureAnimation or StopFeatureAnimation. The
 * chain finds three animation nodes by id and maps them to the keys -1, 0 and 1. It adds a render
 * node under the holder node and to the tickable root, then wraps a ReferenceAnticipatorsActivator
 * in a composite.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Scene.V3;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.ReferenceObjects
{
    internal class FeatureAnimationNameConvention : AnimationNameConvention
    {
        /// <summary>
        /// Start state name posted for this feature; the stop name is left to the base convention.
        /// </summary>
        public override string GetStartStateName() { return "anim"; }
    }

    internal class Slot122ReferenceFeatureActivator : EnvironmentComponent
    {
        private TickableObject _tickable;
        private GameComponent _slotScene;

        private const string TopToBottomActivatorId = "top_to_bot";
        private const string BottomToTopActivatorId = "bot_to_top";
        private const string FullWildAnimationId = "wild_4x1";
        private const string ActivatorsContainerId =  "exp_wild_holder";

        private IReadOnlyList<ReelEngine> _reelEngines;

        /// <summary>
        /// Holds the one composite activator built in CreateFeatureActivator.
        /// </summary>
        private IList<IReelAnimationActivator> _activator; 

        public void StartFeatureAnimation(int reelId, int animationId)
        {
            // Forwards the reel id and animation id with the fixed values 1 and 0 in the second
            // and fourth places; Stop passes the same fixed values.
            _activator[0].Start(reelId, 1, animationId, 0);
        }

        public void StopFeatureAnimation(int reelId, int animationId)
        {
            _activator[0].Stop(reelId, 1, animationId, 0);
        }

        public override void ProcessEnvironment()
        {
            _tickable = MachineEnvironment.Tickable;
            _slotScene = MachineEnvironment.SlotScene;
            // The environment must be a MultiEngineMachineEnvironment; only its first reel engine
            // is used.
            var multiReelEnvironment = MachineEnvironment as MultiEngineMachineEnvironment;
            _reelEngines = multiReelEnvironment.MultiReelEngines.ReelEngines;
            _activator = CreateFeatureActivator();
        }

        protected IList<IReelAnimationActivator> CreateFeatureActivator()
        {
            var animationNameConvention = new FeatureAnimationNameConvention();
            var sceneObjects = new Dictionary<int, GameComponent>();
            var topToBottomAnimation = _slotScene.BfSearch<AbstractNode>(TopToBottomActivatorId);
            var botToTopAnimation = _slotScene.BfSearch<AbstractNode>(BottomToTopActivatorId);
            var wildAnimation = _slotScene.BfSearch<AbstractNode>(FullWildAnimationId);
            sceneObjects.Add(-1, wildAnimation);
            sceneObjects.Add(0, topToBottomAnimation);
            sceneObjects.Add(1, botToTopAnimation);           
            var hierarchyObject = _slotScene.BfSearch<AbstractNode>(ActivatorsContainerId);
            var render = new ReferenceAnticipatorsRenderNode(MachineEnvironment.Game);
            hierarchyObject.AddChild(render);
            _tickable.AddChild(render);
            // A zero offset means positions reach the activator unchanged.
            var activator = new ReferenceAnticipatorsActivator(sceneObjects, animationNameConvention, render, new Vector2D(0, 0))
            {
                Engine = _reelEngines[0]
            };

            var activators = new List<IReelAnimationActivator>
            {
                activator
            };

            var refernceActivators = new List<IReelAnimationActivator> { new CompositeReelAnimationActivator(activators.ToArray()) };

            return refernceActivators;
        }
    }
}
