/*
 * Replaces the default static icon draw order comparer with a StickyIconsComparer. That comparer
 * receives the upper static icons plus the single sticky transformation index, 29.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.ReelsSceneObjects;


namespace ZALVETIA.Machines.Slot.Slot.Slot92
{
    internal class BeerFestIconsDrawOrderComponent : DefaultIconsDrawOrderComponent
    {
        public BeerFestIconsDrawOrderComponent(List<int> upperStaticIcons, List<int> upperAnimIcons = null)
            : base(upperStaticIcons, upperAnimIcons)
        {
        }

        protected override void CreateStaticIconsComparer()
        {
            _gameEnvironment.IconRenderObject
                            .IconDrawOrderComparer = new StickyIconsComparer(_upperStaticIcons,
                                                                             new[] { BeerFestConstants.STICKY_TRANSFORMATION_INDEX });
        }
    }
}
