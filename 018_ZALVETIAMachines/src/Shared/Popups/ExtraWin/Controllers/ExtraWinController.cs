using System.Threading;
using System.Threading.Tasks;
using ReelsEngine;
using Slots.Common;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;

namespace ZALVETIA.Machines.Shared.Popups.ExtraWin.Controllers
{
    /// <summary>
    /// A spin's extra win told to the slot game as the big and mega win components tell theirs (ExtraWinGained, with
    /// the spin's win), for the host to show; waited on until the host releases it (at once where no host listens).
    /// </summary>
    public class ExtraWinController : IExtraWinController
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public ExtraWinController(IEventAggregator eventAggregator, IResponseProvider<SpinResponse> responseProvider)
        {
            _eventAggregator = eventAggregator;
            _responseProvider = responseProvider;
        }

        public Task ProcessExtraWinAsync(ExtraWinType winType, CancellationToken token)
        {
            var awaiter = new Awaiter();
            awaiter.AddRef();
            _eventAggregator.SendMessage(new ExtraWinEvents.ExtraWinGained(awaiter, winType, _responseProvider.Current?.WinAmount ?? 0, null));
            return awaiter.Task.WaitAsync(token);
        }
    }
}
