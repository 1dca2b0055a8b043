using System;

namespace ZALVETIA.Machines.Slot.Events
{
    /// <summary>
    /// Asks the host for its global overlay over the whole screen (blocking input while a machine's request and popup
    /// run); the host's handler gives its overlay here, and the sender disposes it to take it away.
    /// </summary>
    public class ShowGlobalOverlayEvent
    {
        public IDisposable Overlay { get; set; }
    }
}
