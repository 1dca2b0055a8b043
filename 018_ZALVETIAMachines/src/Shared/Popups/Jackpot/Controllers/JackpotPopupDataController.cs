using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers
{
    /// <summary>
    /// Shows a won jackpot's popup at once: the jackpot put on the won jackpots' queue (won once, nothing added) and
    /// the jackpot popup shown, which takes it.
    /// </summary>
    public class JackpotPopupDataController : IJackpotPopupDataController
    {
        private readonly JackpotPopupDataQueue _queue;
        private readonly IJackpotPopupController _popupController;

        public JackpotPopupDataController(JackpotPopupDataQueue queue, IJackpotPopupController popupController)
        {
            _queue = queue;
            _popupController = popupController;
        }

        public Task ShowJackpotPopupAsync(int jackpotId, long amount, CancellationToken token)
        {
            _queue.Put(new JackpotPopupDto(jackpotId, 1, amount));
            return _popupController.ShowPopupAsync(token);
        }
    }
}
