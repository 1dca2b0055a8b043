using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ReelsEngine.Nudging;

namespace ZALVETIA.Machines.Slot.Slot.Slot221
{
    /// <summary>The nudge of a reel whose icons come from the tape the nudge sets (the engine's nudge on that enumerator).</summary>
    public class Slot221NudgeReelSystem : NudgeReelSystem
    {
        public Slot221NudgeReelSystem(Engine engine, IDynamicNudgingIconEnumerator enumerator, IReelsConfig config, IEntityCache entityCache,
            EntityComponentCollection components) : base(engine, enumerator, config, components)
        {
        }
    }
}
