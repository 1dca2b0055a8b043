/*
 * Engine component that installs MermaidFantasyActionPlanBuilder as the machine's action plan
 * builder, combining the machine environment's engine, line and activator objects with the
 * graphics slot parameters and the scene kept from loading.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    internal class MermaidFantasyActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private GameComponent _slotScene;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            // The scene is kept for ProcessEnvironment; Load must run first so the builder's
            // constructor has a scene to search for its holder nodes.
            _slotScene = context.Scene;
        }

        public override void ProcessEnvironment()
        {
            MachineEnvironment.AbstractActionPlanBuilder = new MermaidFantasyActionPlanBuilder(MachineEnvironment.ReelEngine,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName,
                MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator,
                MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator, _graphicsSlotParams.LongIcons, _slotScene);
        }
    }
}
