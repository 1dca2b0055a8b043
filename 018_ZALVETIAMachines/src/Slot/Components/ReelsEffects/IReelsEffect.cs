using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Components.ReelsEffects
{
    /// <summary>
    /// An effect played over the reels beside a spin's own animation (146's shaken background as its reels
    /// expand; 190's and 212's win effects): the action that plays it once.
    /// </summary>
    public interface IReelsEffect
    {
        AbstractIntervalAction GetEffectAction();
    }
}
