using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Configs
{
    /// <summary>
    /// The two bowls' (left and right) progress: their keys in the answers' progress, their thresholds and the state
    /// each shows when full.
    /// </summary>
    public class Slot367ProgressionConfig
    {
        public string LeftBowlKey { get; set; }

        public string RightBowlKey { get; set; }

        public List<int> LeftThreshold { get; set; } = new List<int>();

        public List<int> RightThreshold { get; set; } = new List<int>();

        public int LeftThresholdMaxState { get; set; }

        public int RightThresholdMaxState { get; set; }
    }
}
