/*
 * Creates the Rhino reel engine, feeding it the machine environment's render objects, icon model,
 * reel config, icon enumerator and slot state.
 */
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Common.Infra;
using Evtero;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot79
{
    class RhinoReelEngineComponent : ReelEngineComponent<RhinoReelEngine>
    {
        public RhinoReelEngineComponent()
            : base(false)
        {
        }

        public override ReelEngine CreatEngine()
        {
            // fixFirstLineShift is not passed here, so it takes its default of false.
            return new RhinoReelEngine(
                Game,
                MachineEnvironment.IconRenderObject,
                MachineEnvironment.AnimIconRenderObject,
                MachineEnvironment.IconModel,
                MachineEnvironment.ReelConfig, 
                MachineEnvironment.IconEnumerator,
                MachineEnvironment.SlotState);
        }
    }
}
