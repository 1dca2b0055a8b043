/*
 * Reel engine component that builds an engine of type TReelEngine through reflection. It passes
 * the machine environment's render objects, icon model, reel config and icon enumerator, followed
 * by the wild icon list, the shared state provider and a newly created icons node placed in the
 * scene for nudging.
 */
using System;
using System.Collections.Generic;
using Evtero.Entities;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.ReelEngine
{
    internal class Slot421ReelEngineComponent<TReelEngine> : ReelEngineComponent
        where TReelEngine : ZALVETIA.Machines.Core.ReelEngine
    {
        private readonly IList<int> _wildIcons;
        private readonly Slot421ReelEngineStateProvider _reelEngineStateProvider;

        public Slot421ReelEngineComponent(
            IList<int> wildIcons,
            Slot421ReelEngineStateProvider reelEngineStateProvider) : base(false)
        {
            _wildIcons = wildIcons;
            _reelEngineStateProvider = reelEngineStateProvider;
        }

        public override ZALVETIA.Machines.Core.ReelEngine CreatEngine()
        {
            // Activator.CreateInstance picks a constructor matching these arguments in this order.
            // If TReelEngine has no such constructor, the failure appears at runtime as a
            // MissingMethodException, not at compile time.
            return (ZALVETIA.Machines.Core.ReelEngine)Activator.CreateInstance(
                typeof(TReelEngine),
                Game,
                MachineEnvironment.IconRenderObject,
                MachineEnvironment.AnimIconRenderObject,
                MachineEnvironment.IconModel,
                MachineEnvironment.ReelConfig,
                MachineEnvironment.IconEnumerator,
                NudgeReelsIconObject(),
                _wildIcons,
                _reelEngineStateProvider,
                true);
        }

        /// <summary>
        /// Each call creates a new IconsNode at the position of slot_start. slot_start must exist,
        /// because its transform is read unguarded. If nudge_holder is missing, the node is still
        /// returned but is not attached to the scene.
        /// </summary>
        private IReelsIconsObject NudgeReelsIconObject()
        {
            var containerNode = MachineEnvironment.SlotScene;

            var startReelsNode = containerNode.BfSearch<AbstractNode>("slot_start");
            var nudgingContainerNode = containerNode.BfSearch<ContainerNode>("nudge_holder");

            var iconObj = new IconsNode(MachineEnvironment.Game);
            iconObj.TransformModel.Position = startReelsNode.TransformModel.Position;

            nudgingContainerNode?.AddChild(iconObj);
            return iconObj;
        }
    }
}
