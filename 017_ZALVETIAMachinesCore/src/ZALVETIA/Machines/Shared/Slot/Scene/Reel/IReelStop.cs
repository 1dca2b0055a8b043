using System;
using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Shared.Slot.Scene.Reel
{
    /// <summary>
    /// A reel engine as a spin's stop sees it: its reels (by its config), each told to stop on the icons the spin's
    /// answer gives it, and told when it has landed.
    /// </summary>
    public interface IReelStop
    {
        IReelsConfig ReelConfig { get; }

        event Action<int> ReelStoped;

        void Stop(int reelIndex, IEnumerable<int> winTapes);
    }
}
