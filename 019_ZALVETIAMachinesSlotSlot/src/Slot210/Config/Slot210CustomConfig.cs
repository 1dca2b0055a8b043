/*
 * Per-game config for this slot holding stop orders and reel delays for two-hole and three-hole
 * cases. Load fills each array from JSON and falls back to built-in defaults when a key is absent.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot210.Config
{
    using ZALVETIA.Machines.Slot.Config;
    using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
    using Newtonsoft.Json.Linq;

    internal class Slot210CustomConfig : ICustomGameConfig
    {
        public int[] TwoHolesStopOrder { get; set; }

        public int[] TwoHolesOpenReelDelays { get; set; }

        public int[] ThreeHolesStopOrder { get; set; }

        public int[] ThreeHolesOpenReelDelays { get; set; }

        /// <summary>
        /// Each default has five entries, and both default stop orders are permutations of 0 to 4.
        /// The delay properties read the keys "twoHolesReelDelays" and "threeHolesReelDelays",
        /// which differ from the property names.
        /// </summary>
        public void Load(JObject json)
        {
            this.TwoHolesStopOrder = JsonUtils.ReadArray<int>(json,
                "twoHolesStopOrder", new []{ 1, 3, 0, 2, 4 });

            this.TwoHolesOpenReelDelays = JsonUtils.ReadArray<int>(json,
                "twoHolesReelDelays", new []{ 1000, 2500, 300, 1000, 300 });

            this.ThreeHolesStopOrder = JsonUtils.ReadArray<int>(json,
                "threeHolesStopOrder", new []{ 1, 3, 2, 0, 4 });

            this.ThreeHolesOpenReelDelays = JsonUtils.ReadArray<int>(json,
                "threeHolesReelDelays", new []{ 1000, 100, 1500, 1000, 1000 });
        }
    }
}
