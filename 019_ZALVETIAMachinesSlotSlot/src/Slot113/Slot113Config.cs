/*
 * Holds the tuning values for this slot and reads them from a JSON object, using a built-in
 * default for any key it does not find. For example, a JSON object without
 * "jackpotAnticipationReelStopDelay" leaves that delay at 2500.
 */
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    internal class Slot113Config : ICustomGameConfig
    {
        public int JackpotMinimumIconsToWin { get; private set; }

        public int[] MaxJackpotsOnReels { get; private set; }

        public float JackpotAnticipationReelStopDelay { get; private set; }
        
        public float RandomMultiplierReelStopDelay { get; private set; }

        public float RandomMultiplierWinShowTime { get; private set; }

        public float SlotAfterStopDelay { get; private set; }

        public void Load(JObject json)
        {
            JackpotMinimumIconsToWin = JsonUtils.ReadInt(json, "jackpotMinimumIconsToWin", 5);

            // The default array, used when the key is absent, has five entries: 3, 2, 1, 1, 2.
            MaxJackpotsOnReels = JsonUtils.ReadArray(json,
                "maxJackpotsOnReels",
                () => new[] { 3, 2, 1, 1, 2 });

            JackpotAnticipationReelStopDelay = JsonUtils.ReadFloat(json, "jackpotAnticipationReelStopDelay", 2500);
            
            RandomMultiplierReelStopDelay = JsonUtils.ReadFloat(json, "randomMultiplierReelStopDelay", 200);
            
            RandomMultiplierWinShowTime = JsonUtils.ReadFloat(json, "randomMultiplierWinShowTime", 500);

            SlotAfterStopDelay = JsonUtils.ReadFloat(json, "slotAfterStopDelay", 500);
        }
    }
}
