using ZALVETIA.Machines.Shared.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The reel engines of a multi-engine slot with one engine kept to animate over the others (as in 107's
    /// builder and spin animations, whose rotation engines leave it out): that engine rests (it neither spins nor stops
    /// with the others; the machine's component gives it the spin's view and shows it around a win), the first of the
    /// others stays the slot's engine.
    /// </summary>
    public class MultiEngineWithAnimEngineComponent : MultiEngineReelEngineComponent
    {
        private readonly int _animEngineIndex;

        public MultiEngineWithAnimEngineComponent(int animEngineIndex)
        {
            _animEngineIndex = animEngineIndex;
        }

        protected override ZALVETIA.Machines.Core.ReelEngine CreateReelEngine(int index, MultiEngineMachineEnvironment environment)
        {
            var engine = base.CreateReelEngine(index, environment);
            if (index == _animEngineIndex)
                engine.Active = false;
            return engine;
        }
    }
}
