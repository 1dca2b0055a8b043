/*
 * Declares asynchronously sticking a list of icon indexes, and clearing the stuck icons
 * synchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public interface IStickyIconsController
    {
        Task StickIconsAsync(IList<IconIndex> icons);
        void Clear();
    }
}
