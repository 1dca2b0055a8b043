/*
 * Installs an UpperOrderedIconsComparer on both the static and the animated icon render objects,
 * each comparer built from the upper icon list held by the base component.
 */
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot102
{
    internal class UpperOrderedIconsDrawOrderComponent : DefaultIconsDrawOrderComponent
    {
        /// <summary>
        /// The one list is passed for both of the base's icon lists, so both comparers are built
        /// from the same ids.
        /// </summary>
        public UpperOrderedIconsDrawOrderComponent(List<int> icons) : base(icons, icons)
        {
        }

        protected override void CreateStaticIconsComparer()
        {
            _gameEnvironment.IconRenderObject.IconDrawOrderComparer = new UpperOrderedIconsComparer(_upperStaticIcons);
        }

        protected override void CreateAnimIconsComparer()
        {
            _gameEnvironment.AnimIconRenderObject.IconDrawOrderComparer = new UpperOrderedIconsComparer(_upperAnimIcons);
        }
    }
}
