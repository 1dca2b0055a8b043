/*
 * Slot179Config.Load looks for a "Progressive" object and, when one is present, lets
 * Slot179ProgressiveConfig read its counting time from it. If that section or its value is absent,
 * the time stays 0.
 */
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot179
{
    /// <summary>Slot 179's custom configuration as its chest bonus reads it: the progressive win's counting time (ms).</summary>
    public class Slot179Config : ICustomGameConfig
    {
        public Slot179ProgressiveConfig Progressive { get; private set; } = new Slot179ProgressiveConfig();

        public void Load(JObject json)
        {
            // If the key holds something other than an object, the cast gives null, so the
            // existing default instance is kept.
            var progressive = json["Progressive"] as JObject;
            if (progressive != null)
            {
                Progressive.Load(progressive);
            }
        }
    }

    public class Slot179ProgressiveConfig
    {
        public int BonusWinCountingTime { get; private set; }

        internal void Load(JObject json)
        {
            BonusWinCountingTime = json.Value<int?>("BonusWinCountingTime") ?? 0;
        }
    }
}
