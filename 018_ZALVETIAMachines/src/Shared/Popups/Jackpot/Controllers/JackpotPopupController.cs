using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers.Show;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers
{
    /// <summary>
    /// Takes the first won jackpot waiting in the queue and shows its popup: the show controller of the jackpot's
    /// popup type (the last registered for it); a type with none throws. Nothing waiting shows nothing.
    /// </summary>
    public class JackpotPopupController : IJackpotPopupController
    {
        private readonly JackpotPopupDataQueue _queue;
        private readonly IJackpotPopupTypeMapping _typeMapping;
        private readonly IEnumerable<IJackpotShowPopupController> _showControllers;

        public JackpotPopupController(JackpotPopupDataQueue queue, IJackpotPopupTypeMapping typeMapping,
            IEnumerable<IJackpotShowPopupController> showControllers)
        {
            _queue = queue;
            _typeMapping = typeMapping;
            _showControllers = showControllers;
        }

        public Task ShowPopupAsync(CancellationToken token)
        {
            if (!_queue.TryTake(out var popupDto))
                return Task.CompletedTask;
            var popupType = _typeMapping.GetType(popupDto.JackpotId);
            var showController = _showControllers.LastOrDefault(c => c.PopupType == popupType)
                ?? throw new InvalidOperationException($"No jackpot popup of the type {popupType}");
            return showController.ShowPopupAsync(popupDto, token);
        }
    }
}
