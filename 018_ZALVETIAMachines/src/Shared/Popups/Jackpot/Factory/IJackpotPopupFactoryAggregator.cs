using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups.Jackpot;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Factory
{
    /// <summary>Makes a jackpot popup by its type, through the factory the machine's modules registered for it.</summary>
    public interface IJackpotPopupFactoryAggregator
    {
        Task<JackpotPopup> CreatePopupAsync(string popupType, CancellationToken token);
    }
}
