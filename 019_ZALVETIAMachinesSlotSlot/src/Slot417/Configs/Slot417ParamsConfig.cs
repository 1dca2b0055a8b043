/*
 * Numeric parameters from the ParamsConfig section, shaped to fit both the Slot355 params
 * interface and the award zone params interface.
 */
using ZALVETIA.Machines.Shared.Slot.AwardZone.Config;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Configs
{
    /// <summary>
    /// Локальные данные для параметров из конфига
    /// </summary>
    public class Slot417ParamsConfig : ISlot355ParamsConfig, IAwardZoneParams
    {
        public int LineCount { get; set; }
        public int ReelCount { get; set; }
        public int AnimEngineIndex { get; set; }
        public int[] RegularEnginesIndexes { get; set; }
        public int RegularEngineCount { get; set; }

        public int IconIdColorToDimOffset { get; set; }
    }
}
