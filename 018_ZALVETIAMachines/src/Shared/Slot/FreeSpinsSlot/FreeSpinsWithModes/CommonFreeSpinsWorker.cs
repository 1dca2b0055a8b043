using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes
{
    /// <summary>What each step's processor of a kind of free spins has: the kind it serves and its work.</summary>
    public interface IFreeSpinsModeProcessor
    {
        /// <summary>The kind of free spins it serves (the free spins' mode id).</summary>
        string FreeSpinsType { get; }

        Task ProcessAsync(CancellationToken token);
    }

    /// <summary>
    /// A step of free spins of several kinds (451's free spins modules register one processor per kind
    /// and step): runs the step's processor of the kind the current answer plays (its free spins' mode id); none when no
    /// processor serves it.
    /// </summary>
    public class CommonFreeSpinsWorker<TProcessor> : IWorker
        where TProcessor : IFreeSpinsModeProcessor
    {
        private readonly IEnumerable<TProcessor> _processors;
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public CommonFreeSpinsWorker(IEnumerable<TProcessor> processors, IResponseProvider<SpinResponse> responseProvider)
        {
            _processors = processors;
            _responseProvider = responseProvider;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            var freeSpinsType = _responseProvider.Current.freeSpinModeId.ToString();
            var processor = _processors.LastOrDefault(p => p.FreeSpinsType == freeSpinsType);
            return processor == null ? Task.CompletedTask : processor.ProcessAsync(token);
        }
    }
}
