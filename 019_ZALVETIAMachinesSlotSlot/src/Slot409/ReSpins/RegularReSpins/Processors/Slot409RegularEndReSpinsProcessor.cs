/*
 * Ends regular re-spins by handing the whole step to
 * Slot409RegularRsInternalProcessor.EndRsProcessAsync and returning its task as is. ReSpinsType is
 * set at construction and exposed unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins.Processors
{
    internal class Slot409RegularEndReSpinsProcessor : IEndReSpinsProcessor
    {
        private readonly Slot409RegularRsInternalProcessor _regularRsInternalProcessor;

        public string ReSpinsType { get; }

        public Slot409RegularEndReSpinsProcessor(string reSpinsType, 
            Slot409RegularRsInternalProcessor regularRsInternalProcessor)
        {
            _regularRsInternalProcessor = regularRsInternalProcessor;
            ReSpinsType = reSpinsType;
        }
        
        /// <summary>
        /// No work of its own is done here, so any handling of the token is left to the internal
        /// processor.
        /// </summary>
        public Task ProcessAsync(CancellationToken token)
        {
            return _regularRsInternalProcessor.EndRsProcessAsync(token);
        }
    }
}
