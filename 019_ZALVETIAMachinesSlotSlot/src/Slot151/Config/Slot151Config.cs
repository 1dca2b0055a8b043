/*
 * Reads this slot's two timing values from its JSON config. 3000 and 2000 are the fallbacks passed
 * to ReadInt. The scatter popup reads ShowItemDuration and the jackpot panel reads
 * JackpotWinAnimationDuration.
 */
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot151.Config
{
    public class Slot151Config : ICustomGameConfig
    {
        public int ShowItemDuration { get; private set; }
        public int JackpotWinAnimationDuration { get; private set; }

        public void Load(JObject json)
        {
            ShowItemDuration = JsonUtils.ReadInt(json, "showItemDuration", 3000);
            JackpotWinAnimationDuration = JsonUtils.ReadInt(json, "jackpotWinAnimationDuration", 2000);
        }
    }
}
