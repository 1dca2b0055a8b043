/*
 * Supplies the scene object names the random feature prize panel uses; the cell and item names are
 * format patterns, so filling {0} with 3 gives cell_3 and prize_3.
 */
using ZALVETIA.Machines.Slot.Components.RandomFeature.Panel;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    internal class Slot197FeaturePanelNameConvention : IRandomFeaturePanelNameConvention
    {
        public string CellNamePattern => "cell_{0}";
        public string ItemNamePattern => "prize_{0}";
        public string FeaturePanelName => @"prize_panel";
        public string MovingSoundName => @"rolling_sound";
        public string TriggeringSoundName => @"trigger_sound";
        public string ItemTriggerParticlesName => @"prize_particle";
        public string StartPointName => "start";
        public string EndPointName => "end";
    }
}
