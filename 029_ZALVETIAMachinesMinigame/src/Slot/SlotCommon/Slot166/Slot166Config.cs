using System.Linq;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Shared.Slot.Wheel;
using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot166
{
    /// <summary>Slot 166's custom configuration as its progressive bonus reads it: the bonus wheels, the jackpot wheel and the delay between their stops (ms).</summary>
    public class Slot166Config : ICustomGameConfig
    {
        public WheelConfig[] ProgressBonusWheels { get; private set; } = new WheelConfig[0];

        public int WheelStopDelay { get; private set; }

        /// <summary>The jackpot wheel's timings ("JackpotBonusWheel", invented: no file names its key).</summary>
        public WheelConfig JackpotBonusWheel { get; private set; } = new WheelConfig();

        public void Load(JObject json)
        {
            WheelStopDelay = json.Value<int?>("WheelStopDelay") ?? 0;
            if (json["JackpotBonusWheel"] is JObject jackpotWheel)
            {
                JackpotBonusWheel.Load(jackpotWheel);
            }
            var wheels = json["ProgressBonusWheels"] as JArray;
            if (wheels != null)
            {
                ProgressBonusWheels = wheels.OfType<JObject>().Select(item =>
                {
                    var wheel = new WheelConfig();
                    wheel.Load(item);
                    return wheel;
                }).ToArray();
            }
        }
    }
}
