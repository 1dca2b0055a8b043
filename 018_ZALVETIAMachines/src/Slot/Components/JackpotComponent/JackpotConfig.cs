using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Components.JackpotComponent
{
    /// <summary>
    /// A jackpot panel's landing settings: how many jackpot icons each reel can show and how many a jackpot needs (the
    /// defaults those of the jackpot machine beside it: five reels).
    /// </summary>
    public class JackpotConfig : ICustomGameConfig
    {
        public int JackpotMinimumIconsToWin { get; private set; }

        public int[] MaxJackpotsOnReels { get; private set; }

        public virtual void Load(JObject json)
        {
            JackpotMinimumIconsToWin = JsonUtils.ReadInt(json, "jackpotMinimumIconsToWin", 5);
            MaxJackpotsOnReels = JsonUtils.ReadArray(json, "maxJackpotsOnReels", () => new[] { 3, 2, 1, 1, 2 });
        }
    }
}
