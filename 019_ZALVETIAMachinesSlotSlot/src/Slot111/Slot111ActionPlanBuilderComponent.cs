/*
 * Plugs this slot's action plan builder into the machine environment. Processing the environment
 * creates a Slot111ActionPlanBuilder from the environment's reel engine, line model, line
 * renderer, animation name and activators. It also passes the graphics params' wild icons and wild
 * enumerator and the random voice component given to the constructor, then stores the builder as
 * the environment's plan builder.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot111 {
    internal class Slot111ActionPlanBuilderComponent : BaseActionPlanBuilderComponent {

        private readonly RandomVoiceComponent _randomVoiceComponent;

        public Slot111ActionPlanBuilderComponent(RandomVoiceComponent randomVoiceComponent) {
            _randomVoiceComponent = randomVoiceComponent;
        }

        public override void ProcessEnvironment() {
            MachineEnvironment.AbstractActionPlanBuilder = new Slot111ActionPlanBuilder(
                MachineEnvironment.ReelEngine,
                MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject,
                MachineEnvironment.AnimationName,
                MachineEnvironment.AnticipatorActivator,
                MachineEnvironment.WildActivator,
                MachineEnvironment.FeatureActivator,
                _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator,
                _randomVoiceComponent
            );
        }
        
    }
    
}
