using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers.Show
{
    /// <summary>Shows the popups of one jackpot popup type (mini, major...); done when the popup has closed.</summary>
    public interface IJackpotShowPopupController
    {
        string PopupType { get; }

        Task ShowPopupAsync(JackpotPopupDto popupDto, CancellationToken token);
    }
}
