/*
 * Carries a single icon id for the mystery icon.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin
{
    public class Slot424MysteryIcon
    {
        public int IconId { get; set; }
    }
}
