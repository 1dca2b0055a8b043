using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Shared.Slot.Actions.Icons
{
    /// <summary>
    /// The actions that start and stop an animation of the icon stopped at a reel and line.
    /// </summary>
    public interface IIconAnimationProvider
    {
        AbstractIntervalAction GetAnimationOnIcon(int reel, int line, string animation);

        AbstractIntervalAction StopAnimationOnIcon(int reel, int line, string animation);
    }
}
