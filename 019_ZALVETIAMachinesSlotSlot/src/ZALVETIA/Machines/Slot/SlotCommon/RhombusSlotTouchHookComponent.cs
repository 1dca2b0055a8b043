using Evtero;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The reels' touch area of a rhombus slot: its reels stand shifted over the whole slot, so each reel's part of
    /// the area is the slot's width over the reels (not one symbol's width), as high as the slot.
    /// </summary>
    public class RhombusSlotTouchHookComponent : ReelsTouchAreaComponent
    {
        protected override AbstractCheatArea CreateCheatArea(MachineEnvironment environment)
        {
            var config = environment.ReelConfig;
            var reelSize = new Size((int)(config.SlotSize.X / config.ReelCount), (int)config.SlotSize.Y);
            return new ZALVETIA.Machines.Slot.CheatArea.CheatArea(environment.Game, reelSize, config.ReelCount, environment.EventAggregator);
        }
    }
}
