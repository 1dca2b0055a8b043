/*
 * Adds to the shared fake-reels provider a getter that takes an index and a custom-reels flag and
 * returns nested integer lists.
 */
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.FakeReels
{
    public interface ISlot442CustomFakeReelsProvider : IFakeReelsProvider
    {
        List<List<int>> GetFakeReels(int index, bool isCustomFakeReels);
    }
}
