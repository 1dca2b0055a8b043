using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups.Jackpot;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Factory
{
    /// <summary>Makes the popup of one jackpot popup type (mini, major...).</summary>
    public interface IJackpotPopupFactory
    {
        string PopupType { get; }

        Task<JackpotPopup> CreatePopupAsync(CancellationToken token);
    }
}
