/*
 * Adds two jackpot timing settings read from JSON on top of the base configuration, with 250 for
 * the shift duration and 100 for the counting delta passed as default values.
 */
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;
using ZALVETIA.Machines.Slot.Slot.Slot134;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot177
{
    public class Slot177Config : Slot134Config, IJackpotConfig
    {
        public int JackpotShiftDuration { get; private set; }
        public int JackpotCountingDelta { get; private set; }

        public override void Load(JObject json)
        {
            base.Load(json);
            JackpotShiftDuration = JsonUtils.ReadInt(json, "jackpotShiftDuration", 250);
            JackpotCountingDelta = JsonUtils.ReadInt(json, "jackpotCountingDelta", 100);
        }
    }
}
