using System.Threading;
using System.Threading.Tasks;
using Slots.Common;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins
{
    /// <summary>
    /// The close of the re-spins before their end popup (the end worker and the module take it as
    /// 414's end flow): the re-spins' win, the answer's, shown in the footer's win.
    /// </summary>
    public class Slot442ReSpinEndFlowController : ISlot414ReSpinEndFlowController
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IResponseProvider<Slot442MaasSpinModel> _responseProvider;

        public Slot442ReSpinEndFlowController(IEventAggregator eventAggregator,
            IResponseProvider<Slot442MaasSpinModel> responseProvider)
        {
            _eventAggregator = eventAggregator;
            _responseProvider = responseProvider;
        }

        public Task PlayFlowAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            return _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(_responseProvider.Current.WinAmount));
        }
    }
}
