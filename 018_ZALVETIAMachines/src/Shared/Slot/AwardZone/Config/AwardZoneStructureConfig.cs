namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Config
{
    public class AwardZoneStructureConfig : IAwardZoneStructureConfig
    {
        /// <summary>An invented default (README); a machine registers its own config where its scene names the node otherwise.</summary>
        public string AwardZoneId { get; set; } = "award_zone";
    }
}
