using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Shared.Slot.Footer.Worker
{
    /// <summary>Puts the footer in its busy spin state (its callers: Slot414's and Slot361's modules).</summary>
    public class FooterToBusySpinWorker : IWorker
    {
        private readonly ISpinStopFooter _footer;

        public FooterToBusySpinWorker(ISpinStopFooter footer)
        {
            _footer = footer;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _footer.ToBusySpin();
            return Task.CompletedTask;
        }
    }
}
