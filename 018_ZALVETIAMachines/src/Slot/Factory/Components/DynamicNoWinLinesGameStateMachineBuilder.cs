using ZALVETIA.Machines.Slot.Actions.NoWinLines.Animations;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// The dynamic game state machine's component set for slots that pay without lines: its regular, scatter and free
    /// spins' wins frame their icons instead of drawing lines.
    /// </summary>
    public class DynamicNoWinLinesGameStateMachineBuilder : DynamicGameStateMachineBuilder
    {
        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new NoWinLinesRegularSpinAnimationComponent());
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new NoWinLinesScatterAnimationComponent());
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new NoWinLinesFreeSpinAnimationComponent());
        }
    }
}
