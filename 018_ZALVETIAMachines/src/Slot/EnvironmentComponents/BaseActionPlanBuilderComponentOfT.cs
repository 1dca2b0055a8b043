using System;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>
    /// Gives the slot a machine's own action plan builder, TBuilder, made over the same reels, lines,
    /// activators and wild icons as the base one (each such builder takes the base builder's constructor
    /// arguments).
    /// </summary>
    public class BaseActionPlanBuilderComponent<TBuilder> : BaseActionPlanBuilderComponent
        where TBuilder : BaseActionPlanBuilder
    {
        public override void ProcessEnvironment()
        {
            MachineEnvironment.AbstractActionPlanBuilder = (TBuilder)Activator.CreateInstance(typeof(TBuilder),
                MachineEnvironment.ReelEngine, MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject,
                MachineEnvironment.AnimationName, MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator,
                MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator);
        }
    }
}
