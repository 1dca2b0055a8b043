/*
 * Precog settings read by Slot424MainConfig.Load under the PrecogConfig key: an id, an animation
 * state, a probability and a win multiplier.
 */
using ZALVETIA.Machines.Shared.Slot.Precog;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Configs
{
    public class Slot424PrcogConfig : IPrecogConfig
    {
        public string PrecogId { get; set; }
        public string AnimationState { get; set; }
        public int Probability { get; set; }
        public int WinMultiplier { get; set; }
    }
}
