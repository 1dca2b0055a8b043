using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Progress
{
    /// <summary>
    /// Machine 214's custom config, as its progress panels' view reads it: the names of a panel's prize, coins' text and
    /// value's text and icon (keys and defaults invented, as no file gives them).
    /// </summary>
    public class Slot214Config : ICustomGameConfig
    {
        public string PrizeName { get; private set; }
        public string CoinsTextName { get; private set; }
        public string ValueTextName { get; private set; }
        public string ValueIconName { get; private set; }

        public virtual void Load(JObject json)
        {
            PrizeName = (string)json?["progressPrizeName"] ?? "prize";
            CoinsTextName = (string)json?["progressCoinsTextName"] ?? "coins_text";
            ValueTextName = (string)json?["progressValueTextName"] ?? "value_text";
            ValueIconName = (string)json?["progressValueIconName"] ?? "value_icon";
        }
    }
}
