namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Config
{
    /// <summary>Where the award zone stands in the slot's scene: the id of its node, drawn over one cell.</summary>
    public interface IAwardZoneStructureConfig
    {
        string AwardZoneId { get; }
    }
}
