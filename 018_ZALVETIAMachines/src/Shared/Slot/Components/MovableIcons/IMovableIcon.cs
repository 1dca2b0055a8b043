using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Slot.Components.MovableIcons
{
    /// <summary>
    /// A control laid over the reels at a reel and line (a sticky icon, a frame, a coin).
    /// </summary>
    public interface IMovableIcon
    {
        /// <summary>The node placed in the reels area's holder.</summary>
        AbstractNode Node { get; }

        /// <summary>The reel (X) and line (Y) the icon stands at.</summary>
        Point CurrentPosition { get; set; }
    }
}
