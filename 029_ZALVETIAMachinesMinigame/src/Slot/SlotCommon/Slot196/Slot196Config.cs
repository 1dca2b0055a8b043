using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot196
{
    /// <summary>
    /// Slot 196's custom configuration as its bonus wheels read it: the wheels' section (Wheels), each value under its
    /// own name, an absent one 0.
    /// </summary>
    public class Slot196Config : ICustomGameConfig
    {
        public WheelsConfig Wheels { get; private set; } = new WheelsConfig();

        public void Load(JObject json)
        {
            var wheels = json[nameof(Wheels)] as JObject ?? new JObject();
            Wheels = new WheelsConfig
            {
                IdleAnimationMinInterval = wheels.Value<int?>(nameof(WheelsConfig.IdleAnimationMinInterval)) ?? 0,
                IdleAnimationMaxInterval = wheels.Value<int?>(nameof(WheelsConfig.IdleAnimationMaxInterval)) ?? 0,
            };
        }

        /// <summary>The bonus wheels' idle animation: the shortest and longest wait before it plays, in milliseconds.</summary>
        public class WheelsConfig
        {
            public int IdleAnimationMinInterval { get; set; }

            public int IdleAnimationMaxInterval { get; set; }
        }
    }
}
