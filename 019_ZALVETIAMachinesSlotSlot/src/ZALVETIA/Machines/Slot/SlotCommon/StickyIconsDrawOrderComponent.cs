using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The draw order of a slot with sticky icons (97's): its static and animated icon renderers draw the sticky icons
    /// above all others, then the upper icons (StickyIconsComparer), as MultiEngineStickyIconsDrawOrderComponent does
    /// on each engine of a multi-engine slot.
    /// </summary>
    public class StickyIconsDrawOrderComponent : DefaultIconsDrawOrderComponent
    {
        private readonly IList<int> _stickyIndexes;

        public StickyIconsDrawOrderComponent(List<int> upperIcons, params int[] stickyIndexes) : base(upperIcons)
        {
            _stickyIndexes = stickyIndexes;
        }

        protected override void CreateStaticIconsComparer()
        {
            _gameEnvironment.IconRenderObject.IconDrawOrderComparer = new StickyIconsComparer(_upperStaticIcons, _stickyIndexes);
        }

        protected override void CreateAnimIconsComparer()
        {
            _gameEnvironment.AnimIconRenderObject.IconDrawOrderComparer = new StickyIconsComparer(_upperAnimIcons, _stickyIndexes);
        }
    }
}
