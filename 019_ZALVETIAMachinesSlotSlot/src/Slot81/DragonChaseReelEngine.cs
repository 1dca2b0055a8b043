/*
 * Rhombus reel engine whose layout is five reels of 3, 4, 4, 4 and 3 rows; everything else comes
 * from the base engine.
 */
using System.Collections.ObjectModel;
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal class DragonChaseReelEngine : RhombusSlotReelEngine
    {
        public DragonChaseReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift) : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
        }

        /// <summary>
        /// Builds a new read-only collection on every access, so callers cannot alter the layout.
        /// </summary>
        public override ReadOnlyCollection<int> ReelsColumnsHeight => new ReadOnlyCollection<int>(new[] { 3, 4, 4, 4, 3 });
    }
}
