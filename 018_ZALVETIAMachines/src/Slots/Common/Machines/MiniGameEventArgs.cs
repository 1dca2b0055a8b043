using System;

namespace Slots.Common.Machines
{
    /// <summary>A machine asks for its bonus mini game to be started with these parameters.</summary>
    public class MiniGameEventArgs : EventArgs
    {
        public MiniGameEventArgs(MinigameStartParams startParams)
        {
            StartParams = startParams;
        }

        public MinigameStartParams StartParams { get; }
    }
}
