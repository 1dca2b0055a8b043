/*
 * Builds a jackpot panel; covariant, so a builder for a derived listener serves as one for its
 * base.
 */
namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot
{
    public interface IJackpotPanelBuilder<out T> where T : IJackpotItemListener
    {
        IJackpotPanel<T> Build();
    }
}
