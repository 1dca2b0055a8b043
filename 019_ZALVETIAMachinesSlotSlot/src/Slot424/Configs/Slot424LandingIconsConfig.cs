/*
 * Lists of icon ids keyed by landing icon type. The dictionary starts empty until
 * Slot424MainConfig.Load replaces it.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Configs
{
    public class Slot424LandingIconsConfig : ILandingIconsConfig
    {
        public IDictionary<LandingIconType, IList<int>> LandingIcons { get; set; } = new Dictionary<LandingIconType, IList<int>>();
    }
}
