/*
 * Holds the shared-data key "RespinFakeReels"; nameof keeps the string equal to the constant's own
 * name.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417
{
    public class Slot417SharedDataTag
    {
        public const string RespinFakeReels = nameof(RespinFakeReels);
    }
}
