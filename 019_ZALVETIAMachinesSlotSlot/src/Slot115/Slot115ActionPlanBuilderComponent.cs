using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot98;

namespace ZALVETIA.Machines.Slot.Slot.Slot115
{
    /// <summary>
    /// 115's action plan builder in the environment (its builder hands it the random voice as 98's
    /// and 111's builders do): 98's plan builder, whose random voice plays before the win lines.
    /// </summary>
    internal class Slot115ActionPlanBuilderComponent : Slot98ActionPlanBuilderComponent
    {
        public Slot115ActionPlanBuilderComponent(RandomVoiceComponent randomVoiceComponent)
            : base(randomVoiceComponent)
        {
        }
    }
}
