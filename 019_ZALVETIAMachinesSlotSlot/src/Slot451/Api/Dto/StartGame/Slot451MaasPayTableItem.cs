/*
 * Pay table entry pairing an icon id with a double value.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame
{
    public class Slot451MaasPayTableItem
    {
        public int IconId { get; set; }
        public double Value { get; set; }
    }
}
