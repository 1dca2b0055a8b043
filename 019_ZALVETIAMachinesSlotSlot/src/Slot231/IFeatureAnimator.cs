/*
 * Declares the Slot231 feature animations: awaitable trigger and multiplier popups.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot231.DataProvider;

namespace ZALVETIA.Machines.Slot.Slot.Slot231
{
    public interface IFeatureAnimator
    {
        Task ShowTriggerPopupAsync();
        Task ShowMultiplierPopupAsync(int multiplier);

        /// <summary>
        /// Places random wilds, either at given view reel positions or, with PutRandomReelWilds, by
        /// reel index.
        /// </summary>
        void PutRandomWilds(IReadOnlyList<ViewReelIndex> wildPointers);
        void PutRandomReelWilds(IReadOnlyList<int> reelIndexes);
    }
}
