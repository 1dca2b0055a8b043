/*
 * Supplies two holder names: one for the end of a fly and one for wrapping.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot213.Models
{
    internal interface IHolderNameConvention
    {
        string EndFlyHolderName { get; }
        string WrapHolderName { get; }
    }
}
