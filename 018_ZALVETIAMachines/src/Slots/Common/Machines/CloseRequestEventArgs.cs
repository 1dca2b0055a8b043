using System;

namespace Slots.Common.Machines
{
    /// <summary>A plugin asks the lobby to close it, and to open the next plugin if it names one.</summary>
    public class CloseRequestEventArgs : EventArgs
    {
        public CloseRequestEventArgs(IPlugin nextPlugin)
        {
            NextPlugin = nextPlugin;
        }

        public IPlugin NextPlugin { get; }
    }
}
