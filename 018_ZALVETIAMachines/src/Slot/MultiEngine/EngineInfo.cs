using ReelsEngine;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>An engine of a multi-engine slot and its index among the engines.</summary>
    public class EngineInfo
    {
        public EngineInfo(int index, ReelEngine engine)
        {
            Index = index;
            Engine = engine;
        }

        public int Index { get; }

        public ReelEngine Engine { get; }
    }
}
