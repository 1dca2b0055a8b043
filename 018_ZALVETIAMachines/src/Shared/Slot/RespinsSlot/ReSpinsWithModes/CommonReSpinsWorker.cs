using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes
{
    /// <summary>
    /// One step of the re-spins of a machine with several kinds of them: runs the step's processor of the kind the
    /// last answer plays (its re-spins' mode, as the processors' kinds are registered: "0", "1"...); a kind with no
    /// processor for the step does nothing at it.
    /// </summary>
    public class CommonReSpinsWorker<TProcessor> : IWorker where TProcessor : IReSpinsTypeProcessor
    {
        private readonly IEnumerable<TProcessor> _processors;
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public CommonReSpinsWorker(IEnumerable<TProcessor> processors, IResponseProvider<SpinResponse> responseProvider)
        {
            _processors = processors;
            _responseProvider = responseProvider;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            var reSpinsType = _responseProvider.Current.ReSpinModeId.ToString();
            var processor = _processors.FirstOrDefault(p => p.ReSpinsType == reSpinsType);
            return processor == null ? Task.CompletedTask : processor.ProcessAsync(token);
        }
    }
}
