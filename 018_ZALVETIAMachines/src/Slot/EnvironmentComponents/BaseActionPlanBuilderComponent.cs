using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>
    /// Gives the slot the reels engine's action plan builder (the plans of a spin's start, stop and win lines) over
    /// the reels, lines, activators and wild icons the environment holds by then.
    /// </summary>
    public class BaseActionPlanBuilderComponent : EnvironmentComponent
    {
        protected IGraphicsSlotParams _graphicsSlotParams;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _graphicsSlotParams = context.SlotParams;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            MachineEnvironment.AbstractActionPlanBuilder = new BaseActionPlanBuilder(MachineEnvironment.ReelEngine,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName,
                MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator,
                MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator);
        }
    }
}
