using ZALVETIA.Machines.Shared.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot119
{
    /// <summary>
    /// The reel engines of machine 119's family's slots, one an engine: each engine may show a wild of its own beside the
    /// slot's (their free spins' wilds stand on several slots at once).
    /// </summary>
    public class Slot119ReelEngineComponent : MultiEngineReelEngineComponent
    {
        public Slot119ReelEngineComponent() : base(true)
        {
        }
    }
}
