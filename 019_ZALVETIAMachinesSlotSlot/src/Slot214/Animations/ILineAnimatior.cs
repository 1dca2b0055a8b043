/*
 * Declares one awaitable action that runs for a line.
 */
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Animations
{
    internal interface ILineAnimatior
    {
        Task ExecuteLineActionAsync();
    }
}
