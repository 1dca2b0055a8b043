/*
 * Super-wheel meter settings read from the 'meter' section. The registrar treats a milestone value
 * equal to MilestoneWinStateId plus MilestoneIndexIntegrationOffset as the super-wheel state.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Configs
{
    public class Slot450SuperWheelMeterConfig
    {
        public string MeterNodeId { get; set; }
        public string MilestoneStatePattern { get; set; }
        public string MilestoneIdlePattern { get; set; }
        public string MilestoneName { get; set; }
        public int MilestoneDefaultId { get; set; }
        public int MilestoneIndexIntegrationOffset { get; set; }
        public int MilestoneWinStateId { get; set; }
        public int StepAnimationDuration { get; set; }
        public int WinAnimationDuration { get; set; }
    }
}
