/*
 * Progress feature states; Undefined is 0, the enum's default value, and the others count up from
 * 1 in declared order, so reordering them changes their values.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot152
{
    public enum Slot152ProgressFeatureStatus
    {
        Undefined = 0,
        NotAllowed,
        Deactivated,
        MinCollectible,
        MoreCollectible,
        MaxCollectible,
        LockedActive,
        LockedInactive
    }
}
