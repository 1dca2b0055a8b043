using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// A game state machine's component set whose spin animations a machine picks one by one (regular, scatter,
    /// free spins and bonus spins); they are built after the rest (the machine's
    /// additional components too), so that they get what the machine built before them (its landing animators).
    /// </summary>
    public class DynamicGameStateMachineBuilder : CommonGameStateMachineBuilder
    {
        protected override void BuildGameLogicComponent()
        {
            _components.Add(new NewGameStateMachineComponent());
        }

        /// <summary>The spin animations come after the machine's additional components, which a machine may build without the base's.</summary>
        public override void BuildComponents()
        {
            base.BuildComponents();
            BuildRegularSpinAnimationComponent();
            BuildScatterAnimationComponent();
            BuildFreeSpinsAnimationComponent();
            BuildBonusSpinAnimationComponent();
        }

        protected virtual void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new RegularSpinAnimationComponent());
        }

        protected virtual void BuildScatterAnimationComponent()
        {
            _components.Add(new ScatterAnimationComponent());
        }

        protected virtual void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new FreeSpinAnimationComponent());
        }

        protected virtual void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new BonusAnimationComponent());
        }
    }
}
