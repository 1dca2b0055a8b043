using System;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace ZALVETIA.Machines.Shared.Slot.ErrorHandling
{
    /// <summary>
    /// What a MAAS machine's worker or feature processor does with an error its animation or request threw: the
    /// error is logged and the machine goes on; a cancelled one (the machine closing) is no error.
    /// </summary>
    public class SlotErrorHandler
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(SlotErrorHandler));

        public Task Handle(Exception exception, CancellationToken token)
        {
            if (!(exception is OperationCanceledException) && !token.IsCancellationRequested)
            {
                Log.Error("The slot's work failed", exception);
            }

            return Task.CompletedTask;
        }
    }
}
