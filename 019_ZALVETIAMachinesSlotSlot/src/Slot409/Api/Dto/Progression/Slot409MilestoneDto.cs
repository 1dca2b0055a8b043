/*
 * Milestone state wrapper holding only the bowl's progress.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Progression
{
    public class Slot409MilestoneDto
    {
        public Slot409BowlDto Bowl { get; set; }
    }
}
