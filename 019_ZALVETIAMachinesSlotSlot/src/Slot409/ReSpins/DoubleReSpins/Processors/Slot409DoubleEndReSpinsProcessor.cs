/*
 * Ends the double re-spins by returning the shared internal processor's EndRsProcessAsync task
 * without awaiting it, so its completion, cancellation and exceptions reach the caller directly.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpins.Processors
{
    internal class Slot409DoubleEndReSpinsProcessor : IEndReSpinsProcessor
    {
        public string ReSpinsType { get; }
        private readonly Slot409DoubleRsInternalProcessor _doubleRsInternalProcessor;

        public Slot409DoubleEndReSpinsProcessor(string reSpinsType, Slot409DoubleRsInternalProcessor doubleRsInternalProcessor)
        {
            ReSpinsType = reSpinsType;
            _doubleRsInternalProcessor = doubleRsInternalProcessor;
        }

        public Task ProcessAsync(CancellationToken token)
        {
            // No work happens here. All end-of-feature UI changes live in EndRsProcessAsync.
            return _doubleRsInternalProcessor.EndRsProcessAsync(token);
        }
    }
}
