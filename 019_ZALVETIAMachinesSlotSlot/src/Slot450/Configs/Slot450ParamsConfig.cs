/*
 * Plain settable reel, line and engine values read from the 'params' section of the main config.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Configs
{
    public class Slot450ParamsConfig
    {
        public int LineCount { get; set; }

        public int ReelCount { get; set; }

        public int RegularEngineIndex { get; set; }

        public int WinLinesCount { get; set; }

        public List<int> ReelsHeight { get; set; }
    }
}
