using System.Threading;
using ZALVETIA.Common.UserInterface;

namespace Slots.Common.StagesBase
{
    /// <summary>A stage of the game: the screen its popups are shown on, and a token cancelled when it is left.</summary>
    public interface IStage
    {
        IViewContext Screen { get; }

        CancellationToken StageCancellationToken { get; }
    }
}
