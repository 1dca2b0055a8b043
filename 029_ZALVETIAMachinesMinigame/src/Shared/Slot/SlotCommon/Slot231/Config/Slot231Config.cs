using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Shared.Slot.Wheel;
using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot231.Config
{
    /// <summary>
    /// Slot 231's custom configuration as its bonus reads it: the two wheels (outer, inner) and
    /// the id of the first prize that sits on the wheels.
    /// </summary>
    public class Slot231Config : ICustomGameConfig
    {
        public IList<WheelConfig> Wheels { get; private set; } = new List<WheelConfig>();

        public int FirstWheelPrizeId { get; private set; }

        public void Load(JObject json)
        {
            FirstWheelPrizeId = json.Value<int?>("FirstWheelPrizeId") ?? 0;
            var wheels = json["Wheels"] as JArray;
            if (wheels != null)
            {
                Wheels = wheels.OfType<JObject>().Select(item =>
                {
                    var wheel = new WheelConfig();
                    wheel.Load(item);
                    return wheel;
                }).ToList();
            }
        }
    }
}
