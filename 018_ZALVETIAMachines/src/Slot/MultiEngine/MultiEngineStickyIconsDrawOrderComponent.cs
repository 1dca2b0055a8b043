using System.Collections.Generic;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The draw order of a slot of several reel engines with sticky icons: each engine's static and animated icon
    /// renderers draw the sticky icons above all others, then the upper icons (StickyIconsComparer, or the comparer a
    /// machine makes: 158's), as MultiEngineIconsDrawOrderComponent does without sticky icons (122, 158, 200, 212).
    /// </summary>
    public class MultiEngineStickyIconsDrawOrderComponent : MultiEngineIconsDrawOrderComponent
    {
        private readonly IList<int> _stickyIndexes;

        public MultiEngineStickyIconsDrawOrderComponent(List<int> upperIcons, params int[] stickyIndexes)
            : base(upperIcons)
        {
            _stickyIndexes = stickyIndexes;
        }

        public override void Initialize()
        {
            var engines = (MachineEnvironment as MultiEngineMachineEnvironment)?.MultiReelEngines?.ReelEngines;
            if (engines == null)
            {
                return;
            }

            foreach (var engine in engines)
            {
                if (engine.IconRenderObject != null)
                    engine.IconRenderObject.IconDrawOrderComparer = CreateStickyIconsComparer(_upperStaticIcons, _stickyIndexes);
                if (engine.AnimationIconRenderObject != null)
                    engine.AnimationIconRenderObject.IconDrawOrderComparer = CreateStickyIconsComparer(_upperAnimIcons, _stickyIndexes);
            }
        }

        protected virtual IComparer<IconsInfo> CreateStickyIconsComparer(List<int> upperDrawOrderIcons, IList<int> stickyIndexes)
        {
            return new StickyIconsComparer(upperDrawOrderIcons, stickyIndexes);
        }
    }
}
