using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot147
{
    /// <summary>
    /// Machine 147's settings beside its jackpots' (125's): the good fortune's chance in percent and the least win, in
    /// total bets, that it plays on, and the least win, in total bets, that floats its text. The keys' names and the
    /// defaults (no good fortune, a float from one total bet) are invented.
    /// </summary>
    public class Slot147Config : Slot125JackpotConfig
    {
        public int GoodFortuneProbability { get; private set; }

        public int GoodFortuneMinimalWinMultiplier { get; private set; }

        public int FloatingTextMinimalWinMultiplier { get; private set; }

        public override void Load(JObject json)
        {
            base.Load(json);
            GoodFortuneProbability = JsonUtils.ReadInt(json, "goodFortuneProbability", 0);
            GoodFortuneMinimalWinMultiplier = JsonUtils.ReadInt(json, "goodFortuneMinimalWinMultiplier", 10);
            FloatingTextMinimalWinMultiplier = JsonUtils.ReadInt(json, "floatingTextMinimalWinMultiplier", 1);
        }
    }
}
