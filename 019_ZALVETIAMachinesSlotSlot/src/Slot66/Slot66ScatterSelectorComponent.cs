using ZALVETIA.Machines.Slot.Components.Scatter.Selector;

namespace ZALVETIA.Machines.Slot.Slot.Slot66
{
    /// <summary>
    /// Machine 66's scatter selector, which 98's builder uses. No file holds what would make it 66's own, so it is the
    /// scatter selector of a slot without a game state machine.
    /// </summary>
    public class Slot66ScatterSelectorComponent : ScatterSelectorComponent
    {
    }
}
