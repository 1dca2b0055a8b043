/*
 * Installs a RobinHoodActionPlanBuilder as the machine's action plan builder, using
 * MachineEnvironment's engine, line and activator objects plus a respins anticipation activator
 * built on the loaded scene. Load must run before ProcessEnvironment, because the scene it
 * captures is used there.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
    internal class RobinHoodActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private SceneObject _scene;
        private readonly RobinHoodReelParams _reelParameters;

        public RobinHoodActionPlanBuilderComponent(RobinHoodReelParams reelParameters)
        {
            _reelParameters = reelParameters;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            // `as` leaves _scene null when the context scene is not a SceneObject, and that null
            // is passed on to the activator.
            _scene = context.Scene as SceneObject;
        }

        public override void ProcessEnvironment()
        {
            MachineEnvironment.AbstractActionPlanBuilder = new RobinHoodActionPlanBuilder(MachineEnvironment.ReelEngine, MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName, MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator, MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, new RobinHoodRespinsAnticipationActivator(_scene, MachineEnvironment.ReelConfig), _reelParameters);
        }
    }
}
