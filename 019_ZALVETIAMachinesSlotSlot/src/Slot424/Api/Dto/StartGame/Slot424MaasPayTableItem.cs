/*
 * One pay table entry pairing an icon id with a numeric value.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame
{
    public class Slot424MaasPayTableItem
    {
        public int IconId { get; set; }

        public double Value { get; set; }
    }
}
