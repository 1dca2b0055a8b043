using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Config.LandingIcons
{
    /// <summary>Slot311's landing icons' section: the icons it animates as they land, by kind.</summary>
    public class Slot311LandingIconsConfig : ILandingIconsConfig
    {
        public IDictionary<LandingIconType, IList<int>> LandingIcons { get; set; } = new Dictionary<LandingIconType, IList<int>>();
    }
}
