using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Popups.ExtraWin.Controllers
{
    /// <summary>The presentation of a spin's extra win (big, mega win...) of its type; done when it is over.</summary>
    public interface IExtraWinController
    {
        Task ProcessExtraWinAsync(ExtraWinType winType, CancellationToken token);
    }
}
