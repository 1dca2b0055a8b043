/*
 * Holds display and timing settings that Load reads from a JSON object, each falling back to its
 * literal default when the key is absent. Until Load runs, every property is zero, and only Load
 * can set them.
 */
namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot182
{
    using Machines.Slot.Config;
    using Machines.VideoSlot.NRE.Config.Config;
    using Newtonsoft.Json.Linq;

    public class Slot182Config : ICustomGameConfig
    {
        public int FirstCommonIconId { get; private set; }
        public int LastCommonIconId { get; private set; }
        public int BugTopPostion { get; private set; }
        public int BugFlyDuration { get; private set; }
        public int AnimationInterval { get; private set; }
        public int AnimationStartInterval { get; private set; }
        public int FlyFromLighterDuration { get; private set; }
        public float IpadOffsetX { get; private set; }
        public float IpadOffsetY { get; private set; }
        public float OffsetX { get; private set; }
        public float OffsetY { get; private set; }

        public void Load(JObject json)
        {
            // By default the common icon ids span 3 to 13.
            FirstCommonIconId = JsonUtils.ReadInt(json, "firstCommonIconId", 3);
            LastCommonIconId = JsonUtils.ReadInt(json, "lastCommonIconId", 13);
            BugTopPostion = JsonUtils.ReadInt(json, "bugTopPostion", -70);
            // Durations and intervals are plain ints; their unit is decided by the code that reads
            // them.
            BugFlyDuration = JsonUtils.ReadInt(json, "bugFlyDuration", 4000);
            AnimationInterval = JsonUtils.ReadInt(json, "animationInterval", 1000);
            AnimationStartInterval = JsonUtils.ReadInt(json, "animationStartInterval", 2000);
            FlyFromLighterDuration = JsonUtils.ReadInt(json, "flyFromLighterDuration", 1000);
            // The JSON keys begin with "iPad" while the properties begin with "Ipad"; lookups use
            // the key strings exactly as written here.
            IpadOffsetX = JsonUtils.ReadFloat(json, "iPadOffsetX", 50.0f);
            IpadOffsetY = JsonUtils.ReadFloat(json, "iPadOffsetY", 54.0f);
            OffsetX = JsonUtils.ReadFloat(json, "offsetX", 95.0f);
            OffsetY = JsonUtils.ReadFloat(json, "offsetY", 90.0f);
        }
    }
}
