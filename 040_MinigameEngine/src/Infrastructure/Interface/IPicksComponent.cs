/*
 * Declares a round component that exposes a count of available picks.
 */
namespace MinigameEngine.Infrastructure.Interface
{
    public interface IPicksComponent : IRoundComponent
    {
        int AvailablePicks { get; }
    }
}
