using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot
{
    /// <summary>
    /// Opens the jackpot popup for each won jackpot waiting in the queue, the next once the last has closed; each
    /// popup takes its jackpot from the queue.
    /// </summary>
    public class JackpotPopupProcessor : IJackpotPopupProcessor
    {
        private readonly JackpotPopupDataQueue _queue;
        private readonly IJackpotPopupController _popupController;

        public JackpotPopupProcessor(JackpotPopupDataQueue queue, IJackpotPopupController popupController)
        {
            _queue = queue;
            _popupController = popupController;
        }

        public async Task ProcessAllJackpotPopupsAsync(CancellationToken token)
        {
            var count = _queue.Count;
            // At most as many popups as were waiting: a popup that leaves its jackpot in the queue opens no second time.
            while (count-- > 0 && _queue.Count > 0)
            {
                token.ThrowIfCancellationRequested();
                await _popupController.ShowPopupAsync(token);
            }
        }
    }
}
