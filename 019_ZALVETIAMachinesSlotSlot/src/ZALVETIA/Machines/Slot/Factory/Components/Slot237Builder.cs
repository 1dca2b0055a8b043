using ZALVETIA.Machines.Slot.Slot.Slot237;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot237 game components: the game state machine's set, with its big and mega wins (Slot240's,
    /// which also celebrate what its bonus won as the slot leaves it). Its key indicator and progressive chests
    /// wait on types no file holds.
    /// </summary>
    public class Slot237Builder : CommonGameStateMachineBuilder
    {
        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new Slot237MegaWinComponent());
            _components.Add(new Slot237BigWinComponent());
        }
    }
}
