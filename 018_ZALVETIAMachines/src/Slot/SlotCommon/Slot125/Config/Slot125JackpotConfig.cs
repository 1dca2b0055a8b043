namespace ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config
{
    using ZALVETIA.Machines.Slot.Config;
    using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A machine's config with its jackpot panels' shift time and counting step; machines built on it read their own
    /// keys after these.
    /// </summary>
    public class Slot125JackpotConfig : ICustomGameConfig, IJackpotConfig
    {
        public int JackpotShiftDuration { get; private set; }

        public int JackpotCountingDelta { get; private set; }

        public virtual void Load(JObject json)
        {
            // The defaults the jackpot machines beside it use when the keys are absent.
            JackpotShiftDuration = JsonUtils.ReadInt(json, "jackpotShiftDuration", 250);
            JackpotCountingDelta = JsonUtils.ReadInt(json, "jackpotCountingDelta", 100);
        }
    }
}
