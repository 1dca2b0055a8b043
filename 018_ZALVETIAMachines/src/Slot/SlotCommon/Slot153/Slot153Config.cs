/*
 * Extends the jackpot config with settings for two wheels, fake reel icons, scatter and bonus cash
 * icons, free-spin icons and progressive timing. Load runs the base loader first, then reads every
 * property from the JSON object. Each scalar read passes a fallback value; the array reads take
 * none.
 */
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot153
{
    public class Slot153Config : Slot125JackpotConfig
    {
        public int Wheel1SectorsCount { get; private set; }
        public int Wheel1StartDuration { get; private set; }
        public int Wheel1StopDuration { get; private set; }
        public int Wheel1RotationDuration { get; private set; }
        public float Wheel1RotationFrequency { get; private set; }

        public int Wheel2SectorsCount { get; private set; }
        public int Wheel2StartDuration { get; private set; }
        public int Wheel2StopDuration { get; private set; }
        public int Wheel2RotationDuration { get; private set; }
        public float Wheel2RotationFrequency { get; private set; }

        public int[] RegularSpinFakeIcons { get; private set; }
        public int[] FreeSpinsFakeIcons { get; private set; }

        public int ScatterIconId { get; private set; }
        public int BonusGameCashIconStartId { get; private set; }
        /// <summary>
        /// This initializer holds only until Load runs, which always replaces the array with what
        /// ReadArray returns for its key.
        /// </summary>
        public int[] BonusGameCashIcons { get; private set; } =
            { 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43 };

        public int[] BonusGameCashIconsOnReelsCount { get; private set; }
        public int BonusGameCashIconsMinimumToWin { get; private set; }
        public int BonusGameWinCountingTime { get; private set; }

        public int[] FreeSpinsSlotsPassOrder { get; private set; }

        public int FreeSpinsWildIconId { get; private set; }
        public int FreeSpinsProgressiveIconId { get; private set; }
        public int FreeSpinsProgressiveIconFakeId { get; private set; }

        public int ProgressiveIconFlyDelay { get; private set; }

        public int ProgressStepSize { get; private set; }

        /// <summary>
        /// base.Load runs first, so jackpot settings are loaded before these reads. Every property
        /// is assigned on each call, so a second Load overwrites all of them.
        /// </summary>
        public override void Load(JObject json)
        {
            base.Load(json);

            Wheel1SectorsCount = JsonUtils.ReadInt(json, "wheel1SectorsCount", 16);
            Wheel1StartDuration = JsonUtils.ReadInt(json, "wheel1StartDuration", 1000);
            // 10 * 1000 gives a fallback of 10000, against 1000 for the start duration.
            Wheel1StopDuration = JsonUtils.ReadInt(json, "wheel1StopDuration", 10 * 1000);
            Wheel1RotationDuration = JsonUtils.ReadInt(json, "wheel1RotationDuration", 100);
            Wheel1RotationFrequency = JsonUtils.ReadFloat(json, "wheel1RotationFrequency", 1.0f);

            Wheel2SectorsCount = JsonUtils.ReadInt(json, "wheel2SectorsCount", 6);
            Wheel2StartDuration = JsonUtils.ReadInt(json, "wheel2StartDuration", 1000);
            Wheel2StopDuration = JsonUtils.ReadInt(json, "wheel2StopDuration", 10 * 1000);
            Wheel2RotationDuration = JsonUtils.ReadInt(json, "wheel2RotationDuration", 100);
            Wheel2RotationFrequency = JsonUtils.ReadFloat(json, "wheel2RotationFrequency", 1.0f);

            RegularSpinFakeIcons = JsonUtils.ReadArray<int>(json, "regularSpinFakeIcons");
            FreeSpinsFakeIcons = JsonUtils.ReadArray<int>(json, "freeSpinsFakeIcons");

            ScatterIconId = JsonUtils.ReadInt(json, "scatterIconId", 1);
            // The fallback of 29 equals the first entry of the cash icon initializer. The start id
            // and the icon array come from separate keys and are not checked against each other.
            BonusGameCashIconStartId = JsonUtils.ReadInt(json, "bonusGameCashIconStartId", 29);
            BonusGameCashIcons = JsonUtils.ReadArray<int>(json, "bonusGameCashIcons");
            BonusGameCashIconsOnReelsCount = JsonUtils.ReadArray<int>(json, "bonusGameCashIconsOnReelsCount");
            BonusGameCashIconsMinimumToWin = JsonUtils.ReadInt(json, "bonusGameCashIconsMinimumToWin", 6);
            BonusGameWinCountingTime = JsonUtils.ReadInt(json, "bonusGameWinCountingTime", 8000);

            FreeSpinsSlotsPassOrder = JsonUtils.ReadArray<int>(json, "freeSpinsSlotsPassOrder");
            FreeSpinsWildIconId = JsonUtils.ReadInt(json, "freeSpinsWildIconId", 14);
            FreeSpinsProgressiveIconId = JsonUtils.ReadInt(json, "freeSpinsProgressiveIconId", 26);
            FreeSpinsProgressiveIconFakeId = JsonUtils.ReadInt(json, "freeSpinsProgressiveIconFakeId", 27);

            ProgressiveIconFlyDelay = JsonUtils.ReadInt(json, "progressiveIconFlyDelay", 300);

            ProgressStepSize = JsonUtils.ReadInt(json, "progressStepSize", 10);
        }
    }
}
