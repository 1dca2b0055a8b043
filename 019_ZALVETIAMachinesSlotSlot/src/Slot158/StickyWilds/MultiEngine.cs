/*
 * Sticky-wild support for the multi-engine Slot158 reels. The fixed component places sticky wilds
 * at configured engine, reel and line positions when it starts. On dispose it stops animations and
 * removes sticky entities on the rotation engines. The comparer orders icons for drawing: sticky
 * icons first, then icon ids 1 and 13, then everything else by the base comparer. The draw-order
 * component uses this comparer in place of its base one.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot158.StickyWilds
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using ReelsEngine;
    using ReelsEngine.ReelsSceneObjects;

    using ZALVETIA.Machines.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.ReelEngineExtentions;
    using ZALVETIA.Machines.Slot.SlotCommon;
    
    internal class Slot158FixedStickyIconComponent : MultiEngineStickyIconComponent
    {
        private readonly IEnumerable<Slot158MultiEngineStickyIconInfo> _stickyIconSet;
        private readonly int _stickyWildId;
        
        public Slot158FixedStickyIconComponent(
            int stickyWildId,
            IEnumerable<Slot158MultiEngineStickyIconInfo> stickyIconSet,
            params int[] staticEngineIndexes
        )
            : base(staticEngineIndexes)
        {
            _stickyWildId = stickyWildId;
            _stickyIconSet = stickyIconSet;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Engines are addressed by their index in this list, and that index is matched against
            // EngineId.
            var engines = MultiEnviroment.MultiReelEngines.ReelEngines;

            for (int engineId = 0; engineId < engines.Count; ++engineId)
            {
                // Entries whose EngineId is outside 0 to Count-1 are never matched, so no entity
                // is created for them.
                var stickyIconInfos = _stickyIconSet.Where(x => x.EngineId == engineId);
                foreach (var stickyIconInfo in stickyIconInfos)
                {
                    engines[engineId].CreateStickyWildIconEntity(stickyIconInfo.ReelId, stickyIconInfo.LineId, _stickyWildId);
                }
            }
        }
        
        private void UnStickIcons()
        {
            // Cleanup covers RotationReelEngines, which may not be all of the engines used in
            // Initialize.
            foreach (ReelEngine engine in RotationReelEngines)
            {
                engine.StopAllAnimations();
                engine.EntitiesEngine.RemoveAllStickyIconEntities();
            }
        }

        public override void Dispose()
        {
            UnStickIcons();
            base.Dispose();
        }
    }

    internal class Slot158StickyIconsComparer : StickyIconsComparer
    {
        public Slot158StickyIconsComparer(List<int> upperDrawOrderIcons, IList<int> stickyIndexes)
            : base(upperDrawOrderIcons, stickyIndexes)
        {
        }
        
        public override int Compare(IconsInfo a, IconsInfo b)
        {
            // Stickiness is decided by icon id, not by position.
            bool isSticky1 = _stickyIndexes.Contains(a.Id);
            bool isSticky2 = _stickyIndexes.Contains(b.Id);

            if (isSticky1 && isSticky2)
            {
                return base.Compare(a, b);
            }
            // When only one icon is sticky, that icon sorts after the other.
            if (isSticky1)
            {
                return 1;
            }
            if (isSticky2)
            {
                return -1;
            }

            // These ids are compared directly against IconsInfo.Id.
            const int seven = 1;
            const int yellow7 = 13;

            bool is7Or77 = a.Id == seven || a.Id == yellow7;
            bool is7Or77_2 = b.Id == seven || b.Id == yellow7;

            // When both icons have these ids, DefaultIconsComparer decides, not the base sticky
            // comparer.
            if (is7Or77 && is7Or77_2)
            {
                return DefaultIconsComparer.CompareTo(a, b);
            }

            if (is7Or77)
            {
                return 1;
            }

            if (is7Or77_2)
            {
                return -1;
            }
            
            // Icons that are neither sticky nor id 1 or 13 fall back to the base comparison.
            return base.Compare(a, b);
        }
    }

    internal class Slot158StickyIconsDrawOrderComponent : MultiEngineStickyIconsDrawOrderComponent
    {
        public Slot158StickyIconsDrawOrderComponent(List<int> icons, params int[] stickyIndexes)
            : base(icons, stickyIndexes)
        {
            
        }
        
        protected override IComparer<IconsInfo> CreateStickyIconsComparer(List<int> upperDrawOrderIcons, IList<int> stickyIndexes)
        {
            // This override is how the draw-order component uses the Slot158 ordering.
            return new Slot158StickyIconsComparer(upperDrawOrderIcons, stickyIndexes);
        }
    }
}
