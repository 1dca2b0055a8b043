/*
 * Pairs an icon id with an integer value for the start-game ScatIcons list.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.CashIcon
{
    public class Slot417PayTableItem
    {
        public int IconId { get; set; }
        public int Value { get; set; }
    }
}
