/*
 * Passes each start and end on to several anticipators of one reel, in the order they were given.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator
{
    /// <summary>Several anticipators of one reel started and ended together, in their order.</summary>
    public class CompositeReelAnticipator : IReelAnticipator
    {
        private readonly IReadOnlyList<IReelAnticipator> _anticipators;

        public CompositeReelAnticipator(IEnumerable<IReelAnticipator> anticipators)
        {
            // Copies the sequence once, so later changes to the caller's collection don't alter
            // the set, and a lazy sequence isn't run again at each call.
            _anticipators = new List<IReelAnticipator>(anticipators);
        }

        public void StartAnticipation()
        {
            foreach (var anticipator in _anticipators)
            {
                anticipator.StartAnticipation();
            }
        }

        public void EndAnticipation()
        {
            foreach (var anticipator in _anticipators)
            {
                anticipator.EndAnticipation();
            }
        }
    }
}
