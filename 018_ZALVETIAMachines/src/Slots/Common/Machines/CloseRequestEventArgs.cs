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

        /// <summary>The plugin is closed before it is done (the player backs out), not after its end.</summary>
        public bool IsForceClose { get; set; }
    }
}
