using System.Collections.ObjectModel;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot143
{
    /// <summary>
    /// 143's rhombus reels: five reels of 3, 4, 5, 4 and 3 rows (heights invented: no file gives them), each shorter reel
    /// stopped by <see cref="Slot143BrakingSystem"/>, raised by half the rows it lacks.
    /// </summary>
    internal class Slot143ReelEngine : RhombusSlotReelEngine
    {
        public Slot143ReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel,
            IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
        }

        public override ReadOnlyCollection<int> ReelsColumnsHeight
        {
            get { return new ReadOnlyCollection<int>(new[] { 3, 4, 5, 4, 3 }); }
        }

        protected override RhombusSlotBrakingSystem CreateRhombusSlotBrakingSystem()
        {
            return new Slot143BrakingSystem(EntitiesEngine, InternalConfig, ReelConfig, ReelsColumnsHeight, EntityComponents);
        }
    }
}
