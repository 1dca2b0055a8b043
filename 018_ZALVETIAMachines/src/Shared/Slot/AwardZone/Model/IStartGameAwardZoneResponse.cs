namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Model
{
    /// <summary>The start-game answer as the award zone reads it: the zone the game starts with.</summary>
    public interface IStartGameAwardZoneResponse
    {
        AwardZoneModel AwardZone { get; }
    }
}
