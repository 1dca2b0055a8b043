using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>The icons a slot animates as they land, by kind.</summary>
    public interface ILandingIconsConfig
    {
        IDictionary<LandingIconType, IList<int>> LandingIcons { get; }
    }
}
