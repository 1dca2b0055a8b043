using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.PanelBased
{
    /// <summary>
    /// The icons that stand for the jackpots of a machine's panel, as its jackpot module hands them from its icons config
    /// (414's cash icons; 424's jackpot icons by the icons on a reel, every group's). No file reads more of it than the
    /// icons it holds.
    /// </summary>
    public class JackpotIconsProvider
    {
        public JackpotIconsProvider(params IEnumerable<int>[] iconGroups)
        {
            Icons = iconGroups.SelectMany(group => group).Distinct().ToList();
        }

        public IReadOnlyList<int> Icons { get; }
    }
}
