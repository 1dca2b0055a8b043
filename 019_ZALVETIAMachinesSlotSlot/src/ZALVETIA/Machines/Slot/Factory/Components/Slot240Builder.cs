using ZALVETIA.Machines.Slot.Slot.Slot240;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot240 game components: the game state machine's set, with big and mega wins that wait for its end of free
    /// spins to celebrate their last spin once.
    /// </summary>
    public class Slot240Builder : CommonGameStateMachineBuilder
    {
        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new Slot240MegaWinComponent());
            _components.Add(new Slot240BigWinComponent());
        }
    }
}
