using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// The builder of a slot with several reel engines (its parameters a multi-engine slot's): the game state
    /// machine's components (its answers split over the engines) with an icon model an engine, the engines (the first the slot's unless the machine
    /// picks another) and the free spins that go on into other features; the machine adds or replaces the rest.
    /// </summary>
    public class MultiEngineComponentsBuilder : DynamicGameStateMachineBuilder
    {
        /// <summary>The game state machine whose answers are split over the engines before it takes them.</summary>
        protected override void BuildGameLogicComponent()
        {
            _components.Add(new MultiEngineGameStateMachineComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new MultiEngineIconModelComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new MultiEngineReelEngineComponent());
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new MultiEngineFreeSpinAnimationComponent());
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new MultiEngineRegularSpinAnimationComponent());
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new MultiEngineScatterAnimationComponent());
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new MultiEngineBonusAnimationComponent());
        }
    }
}
