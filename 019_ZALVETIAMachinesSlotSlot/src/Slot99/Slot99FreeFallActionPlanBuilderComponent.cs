using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;

namespace ZALVETIA.Machines.Slot.Slot.Slot99
{
    /// <summary>
    /// Machine 99's action plans: the free-fall plans (symbols started row by row, falling back onto their rows with the
    /// answer, the winners exploding), with the fall and reels' delays and the explosion's animation as 93's builder
    /// gives them (200, 0, the icon's default animation).
    /// </summary>
    internal class Slot99FreeFallActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        public override void ProcessEnvironment()
        {
            MachineEnvironment.AbstractActionPlanBuilder = new FreeFallActionPlanBuilder(
                (FreeFallReelsEngine)MachineEnvironment.ReelEngine, MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject, MachineEnvironment.AnimIconRenderObject, MachineEnvironment.AnimationName,
                string.Empty, 200, 0, MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator,
                MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator);
        }
    }
}
