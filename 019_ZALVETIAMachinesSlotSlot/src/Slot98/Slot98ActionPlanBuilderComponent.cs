/*
 * Creates the Slot98 action plan builder from the engine, line model, line renderer, activators
 * and wild settings held in MachineEnvironment, and stores it back as
 * MachineEnvironment.AbstractActionPlanBuilder.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot98
{
    internal class Slot98ActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private readonly RandomVoiceComponent _randomVoiceComponent;

        public Slot98ActionPlanBuilderComponent(RandomVoiceComponent randomVoiceComponent)
        {
            _randomVoiceComponent = randomVoiceComponent;
        }

        public override void ProcessEnvironment()
        {
            var engine = MachineEnvironment.ReelEngine;

            // The activators and line objects are read at this point, so the components that set
            // them must have run before this one.
            MachineEnvironment.AbstractActionPlanBuilder = new Slot98ActionPlanBuilder(engine, MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject,
                MachineEnvironment.AnimationName, MachineEnvironment.AnticipatorActivator,
                 MachineEnvironment.WildActivator, MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, _randomVoiceComponent);
        }
    }
}
