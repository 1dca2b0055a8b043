/*
 * Pairs an icon id with a double value; the start game response lists these as ScatIcons.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.StartGame
{
    public class Slot450MaasPayTableItem
    {
        public int IconId { get; set; }
        public double Value { get; set; }
    }
}
