namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Config
{
    /// <summary>
    /// What the award zone reads of a machine's parameters: its regular engines and the offset from an
    /// icon's id to its dimmed form's.
    /// </summary>
    public interface IAwardZoneParams
    {
        int[] RegularEnginesIndexes { get; }

        int IconIdColorToDimOffset { get; }
    }
}
