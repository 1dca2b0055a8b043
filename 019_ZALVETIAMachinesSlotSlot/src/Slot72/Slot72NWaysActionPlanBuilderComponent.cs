/*
 * Plugs the Slot72 plan builder into the machine environment. When the environment is processed,
 * it replaces the environment's action plan builder with one wired to the environment's reel
 * engine, line model, renderer and activators. It also passes the wild icons and wild enumerator
 * from the graphics parameters and the mini game indexes given to the constructor.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon.Slot49;
using Evtero.Components;
using ReelsEngine;
using Slots.Common.API.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot72
{
    internal class Slot72NWaysActionPlanBuilderComponent : NWaysActionPlanBuilderComponent
    {
        public Slot72NWaysActionPlanBuilderComponent(List<int> miniGameIndexes) : base(miniGameIndexes)
        { }

        public override void ProcessEnvironment()
        {
            MachineEnvironment.AbstractActionPlanBuilder = new Slot72NWaysActionPlanBuilder(MachineEnvironment.ReelEngine, MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName,
                                                                                            MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator, MachineEnvironment.FeatureActivator,
                                                                                            _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, _miniGameIndexes);
        }

    }
}
