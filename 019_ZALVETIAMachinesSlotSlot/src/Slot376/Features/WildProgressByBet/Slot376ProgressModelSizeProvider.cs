/*
 * Gives the progress model its size: the bar length stored in the shared data.
 */
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.Progress;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    /// <summary>The progress' size: the bar's length the player chose ("ActiveProgression"), the shortest, 10, before.</summary>
    public class Slot376ProgressModelSizeProvider : IProgressModelSizeProvider
    {
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        public Slot376ProgressModelSizeProvider(ISlotSharedDataStorage sharedDataStorage)
        {
            _sharedDataStorage = sharedDataStorage;
        }

        /// <summary>
        /// Reads the key the progress component writes in UpdateRequestParams, so the literal must
        /// match ActiveProgressionTag. Before anything is stored, the fallback Lengths[0] gives 10.
        /// </summary>
        public int Size() => _sharedDataStorage.Get("ActiveProgression", Slot376ProgressComponent.Lengths[0]);
    }
}
