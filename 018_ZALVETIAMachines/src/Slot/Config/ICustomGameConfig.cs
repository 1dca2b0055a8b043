/*
 * Declares a game-specific config that loads itself from a Newtonsoft JObject.
 */
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Config
{
	public interface ICustomGameConfig
    {
        void Load(JObject json);
    }
}
