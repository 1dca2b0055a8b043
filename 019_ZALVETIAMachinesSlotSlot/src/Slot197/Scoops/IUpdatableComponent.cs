/*
 * A component whose update runs asynchronously and is awaited through the returned Task.
 */
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Scoops
{
    interface IUpdatableComponent
    {
        Task UpdateAsync();
    }
}
