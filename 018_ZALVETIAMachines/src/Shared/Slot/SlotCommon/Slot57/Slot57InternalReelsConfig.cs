using ReelsEngine;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot57
{
    /// <summary>
    /// The reels configuration of a free-fall slot: each reel holds one symbol a visible line and no spare, as its
    /// symbols fall out of the window and back in one by one instead of looping round a strip.
    /// </summary>
    public class Slot57InternalReelsConfig : InternalReelsConfig
    {
        public Slot57InternalReelsConfig(IReelsConfig config) : base(config)
        {
            LineCount = config.LineCount;
        }
    }
}
