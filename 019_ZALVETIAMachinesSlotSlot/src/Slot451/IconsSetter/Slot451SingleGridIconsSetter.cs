/*
 * Places the empty icon into one grid cell by handing that cell's position to the reel engine
 * responsible for it.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.IconsSetter
{
    using Machines.Core.BaseGame;
    using Machines.Shared.Slot.IconsSetter;
    using Machines.Shared.Slot.SlotMode;

    public class Slot451SingleGridIconsSetter : SlotReSpinsIconSetterBase
    {
        public Slot451SingleGridIconsSetter(int emptyIconId, ISlotModeEnginesProvider modeEnginesProvider)
            : base(emptyIconId, modeEnginesProvider) { }

        public override void SetEmptyIconByPosition(IconIndex iconIndex)
        {
            // ReelEngines is indexed by the line, not the reel, and the reel then selects the cell
            // inside that engine.
            var reelEngine = ModeEnginesProvider.ReelEngines[iconIndex.Line];
            SetIconForEngine(reelEngine, iconIndex.Reel, EmptyIconId);
        }
    }
}
