/*
 * An id paired with an integer threshold for one bowl milestone entry.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Progression
{
    public class Slot409BowlConfigurationDto
    {
        public int Id { get; set; }
        public int Threshold { get; set; }
    }
}
