using System.Runtime.CompilerServices;
using ZALVETIA.Machines.Core;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>
    /// An event its sender can wait on: each listener that needs time takes a reference (AddRef) and
    /// releases it when done; the event's Task completes once the last reference is released.
    /// </summary>
    public class AwaitEvent : Awaiter
    {
        public TaskAwaiter GetAwaiter()
        {
            return Task.GetAwaiter();
        }
    }
}
