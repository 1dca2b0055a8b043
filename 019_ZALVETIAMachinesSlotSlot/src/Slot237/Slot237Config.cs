using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot237
{
    /// <summary>
    /// Machine 237's custom config, as its key indicator and progressive chests read it: the slot's progressives and
    /// chest wilds, and the key indicator's bubble and idle timings.
    /// </summary>
    public class Slot237Config : ICustomGameConfig
    {
        public Slot237SlotConfig Slot { get; set; }
        public Slot237KeyIndicatorConfig KeyIndicator { get; set; }

        /// <summary>Each section under its property's name (camel case; invented, as no file names the keys), empty when absent.</summary>
        public void Load(JObject json)
        {
            Slot = json["slot"]?.ToObject<Slot237SlotConfig>() ?? new Slot237SlotConfig();
            KeyIndicator = json["keyIndicator"]?.ToObject<Slot237KeyIndicatorConfig>() ?? new Slot237KeyIndicatorConfig();
        }
    }

    public class Slot237SlotConfig
    {
        /// <summary>The progressive that counts the keys.</summary>
        public int KeyProgressiveId { get; set; }

        /// <summary>One progressive a chest; ChestWildIds and ChestWildSubstituteIds go with it by index.</summary>
        public int[] ChestProgressiveIds { get; set; } = new int[0];
        public int[] ChestWildIds { get; set; } = new int[0];
        public int[] ChestWildSubstituteIds { get; set; } = new int[0];
    }

    /// <summary>Times in milliseconds.</summary>
    public class Slot237KeyIndicatorConfig
    {
        public int BubbleHideTime { get; set; }
        public int BubbleHideTimeOnStart { get; set; }
        public int IdleMinInterval { get; set; }
        public int IdleMaxInterval { get; set; }
        public int SpinCountToShowBubble { get; set; }

        /// <summary>The key counts on which the bubble tells of the first and the second key progression.</summary>
        public List<int> FirstKeyProgressionCount { get; set; } = new List<int>();
        public List<int> SecondKeyProgressionCount { get; set; } = new List<int>();
    }
}
