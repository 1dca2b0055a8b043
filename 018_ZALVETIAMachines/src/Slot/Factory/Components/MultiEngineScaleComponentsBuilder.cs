using ZALVETIA.Machines.Slot.MultiEngine.Actions.Scale;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// The builder of a multi-engine slot whose wins scale each engine's animated icons instead of drawing lines (147's
    /// base): its regular spins and free spins are the scale ones; the rest as the multi-engine builder's.
    /// </summary>
    public class MultiEngineScaleComponentsBuilder : MultiEngineComponentsBuilder
    {
        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new MultiEngineScaleRegularSpinAnimationComponent());
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new MultiEngineScaleFreeSpinAnimationComponent());
        }
    }
}
