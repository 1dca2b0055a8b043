/*
 * When the environment is processed, sets the machine environment's action plan builder to a ways
 * builder made from the environment's reels, lines, renderers, animation name and activators, the
 * graphics params' wild icons and wild enumerator, and the mini-game indexes given at
 * construction.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot49
{
    /// <summary>Gives a ways slot its action plans (NWaysActionPlanBuilder) over the environment's parts.</summary>
    public class NWaysActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        /// <summary>
        /// Holds the caller's list itself, not a copy, so later changes to it reach the builder.
        /// </summary>
        protected readonly List<int> _miniGameIndexes;

        public NWaysActionPlanBuilderComponent(List<int> miniGameIndexes)
        {
            _miniGameIndexes = miniGameIndexes;
        }

        public override void ProcessEnvironment()
        {
            // Replaces whatever builder the environment held before.
            MachineEnvironment.AbstractActionPlanBuilder = new NWaysActionPlanBuilder(MachineEnvironment.ReelEngine,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName,
                MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator,
                MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator,
                _miniGameIndexes);
        }
    }
}
