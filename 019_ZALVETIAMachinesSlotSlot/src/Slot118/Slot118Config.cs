using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot118
{
    /// <summary>
    /// The settings of machine 118 and the machines on its mini slots (132): the anticipation icons' groups (a reel
    /// anticipates a group's icons) and the icons that play a landing. The keys' names are invented, as no file names
    /// them; none of either when a key is absent.
    /// </summary>
    public class Slot118Config : ICustomGameConfig
    {
        public int[][] MixedAnticipationIcons { get; private set; } = new int[0][];

        public int[] MixedLandingAnimationIcons { get; private set; } = new int[0];

        public virtual void Load(JObject json)
        {
            MixedAnticipationIcons = json.ReadArray("mixedAnticipationIcons", new int[0][]);
            MixedLandingAnimationIcons = json.ReadArray("mixedLandingAnimationIcons", new int[0]);
        }
    }
}
