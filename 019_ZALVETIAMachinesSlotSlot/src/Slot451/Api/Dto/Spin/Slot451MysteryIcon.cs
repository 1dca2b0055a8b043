/*
 * Wraps the mystery icon's id, sent in spin and start-game responses.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin
{
    public class Slot451MysteryIcon
    {
        public int IconId { get; set; }
    }
}
