using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;

namespace ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines
{
    /// <summary>A scatter spin of a multi-engine slot: each engine that plays shows its own scatter win, all at once.</summary>
    public class MultiEngineScatterAnimationComponent : ScatterAnimationComponent
    {
        protected override AbstractIntervalAction BuildScatterLineAnimation(SpinResponse response)
        {
            if (_reelEngines == null)
                return base.BuildScatterLineAnimation(response);
            return CreateAllEnginesScatterAnimation();
        }
    }
}
