using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Shared.Slot.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot214.Progress;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot231.Config
{
    /// <summary>
    /// Slot 231's custom configuration as its bonus reads it: the two wheels (outer, inner) and
    /// the id of the first prize that sits on the wheels; 214's beside them, as 231's slot (214's builder) reads the same
    /// machine's config (the config manager holds one per machine).
    /// </summary>
    public class Slot231Config : Slot214Config
    {
        public IList<WheelConfig> Wheels { get; private set; } = new List<WheelConfig>();

        public int FirstWheelPrizeId { get; private set; }

        public override void Load(JObject json)
        {
            base.Load(json);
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
