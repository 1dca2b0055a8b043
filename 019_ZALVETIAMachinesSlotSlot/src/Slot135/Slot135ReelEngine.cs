/*
 * Rhombus reel engine for Slot135 that passes all its arguments to the base and only sets the
 * column heights.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using System.Collections.ObjectModel;

namespace ZALVETIA.Machines.Slot.Slot.Slot135
{
    internal class Slot135ReelEngine : RhombusSlotReelEngine
    {
        /// <summary>
        /// Five columns of 5, 4, 3, 4 and 5 rows, 21 cells in total, narrowest in the middle; each
        /// get builds a new read-only collection.
        /// </summary>
        public override ReadOnlyCollection<int> ReelsColumnsHeight
        {
            get
            {
                return new ReadOnlyCollection<int>(new int[]
                {
                    5,
                    4,
                    3,
                    4,
                    5
                });
            }
        }

        public Slot135ReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift) : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
        }
    }
}
