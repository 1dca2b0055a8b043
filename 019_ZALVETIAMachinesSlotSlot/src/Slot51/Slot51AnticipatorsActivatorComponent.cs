/*
 * Builds the anticipation activators and stores them in MachineEnvironment. One composite
 * activator is created per entry of anticipationIcons. Each composite joins an activator over
 * per-column video nodes with one over per-column frame nodes, and every node found is also added
 * as a child of the tickable object.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot51
{
    internal class Slot51AnticipatorsActivatorComponent: AnticipatorsActivatorComponent
    {
        public override void ProcessEnvironment(){
            MachineEnvironment.AnticipatorActivator = CreateAnticipatorActivator(_slotScene, _tickable, _anticipationIcons, _slotColumns);
        }

        private IList<IReelAnimationActivator> CreateAnticipatorActivator(GameComponent scene,
            TickableObject tickable, int[] anticipationIcons, int slotColumns)
        {
            var activators = new List<IReelAnimationActivator>();

            // Only the array's length is used, so the list holds as many activators as
            // anticipationIcons has entries; the icon values don't affect the result.
            for (int i = 0, iLength = anticipationIcons.Length; i < iLength; i++)
            {
                var videoFrames = new AbstractNode[slotColumns];
                var frames = new AbstractNode[slotColumns];
                for (int j = 0; j < slotColumns; j++)
                {
                    videoFrames[j] = scene.BfSearch<AbstractNode>($"reel_{j}_anticipation_{0}_video");
                    frames[j] = scene.BfSearch<AbstractNode>($"reel_{j}_anticipation_{0}");
                    tickable.AddChild(videoFrames[j]);
                    tickable.AddChild(frames[j]);
                }
                activators.Add(new CompositeReelAnimationActivator(new AnticipatorActivator(videoFrames), new AnticipatorActivator(frames)));
            }
            return activators;
        }
    }
}
