/*
 * Turns milestone and milestone configuration DTOs into models, reading only their bowl part; a
 * null source or a null bowl gives null.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Progression;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Convertors
{
    /// <summary>
    /// Reads the bowl's progress and its milestones from an answer; an answer without them gives
    /// none.
    /// </summary>
    public class Slot409BowlConvertor
    {
        public Slot409MilestonesModel Convert(Slot409MilestoneDto source)
        {
            if (source?.Bowl == null)
                return null;

            return new Slot409MilestonesModel
            {
                CurrentMilestoneId = source.Bowl.CurrentMilestoneId,
                Total = source.Bowl.Total
            };
        }

        public Slot409MilestonesConfigurationModel Convert(Slot409MilestonesConfigurationDto source)
        {
            if (source?.Bowl == null)
                return null;

            return new Slot409MilestonesConfigurationModel
            {
                ThresholdById = source.Bowl.ToDictionary(b => b.Id, b => b.Threshold)
            };
        }
    }
}
