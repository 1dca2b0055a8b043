/*
 * Sets the draw-order comparers of the static and the animated icon renderers for this slot,
 * reusing the Slot426 comparer. Both comparers are given the same two icon ids: the scatter and
 * the first wild.
 */
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot426;
using ZALVETIA.Machines.Slot.SlotCommon;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Icons
{
    internal class Slot421IconsDrawOrderComponent : DefaultIconsDrawOrderComponent
    {
        private readonly Slot421IconsConfig _iconsConfig;
        public Slot421IconsDrawOrderComponent(Slot421IconsConfig iconsConfig) : base(null, null)
        {
            _iconsConfig = iconsConfig;
        }

        protected override void CreateStaticIconsComparer()
        {
            // Only WildIcons[0] is passed, so any further wild ids get no special ordering, and an
            // empty WildIcons throws here.
            _gameEnvironment.IconRenderObject.IconDrawOrderComparer =
                new Slot426IconsComparer(new List<int>{_iconsConfig.ScatterIconId,_iconsConfig.WildIcons[0]});
        }
        
        protected override void CreateAnimIconsComparer()
        {
            // The animated renderer gets its own comparer instance, built from the same two ids.
            _gameEnvironment.AnimIconRenderObject.IconDrawOrderComparer =
                new Slot426IconsComparer(new List<int>{_iconsConfig.ScatterIconId,_iconsConfig.WildIcons[0]});
        }
    }
}
