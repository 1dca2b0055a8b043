/*
 * Milestone configuration: the list of bowl milestone ids and thresholds.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Progression
{
    public class Slot409MilestonesConfigurationDto
    {
        public IList<Slot409BowlConfigurationDto> Bowl { get; set; }
    }
}
