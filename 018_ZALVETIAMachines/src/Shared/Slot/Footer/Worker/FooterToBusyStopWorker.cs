using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Shared.Slot.Footer.Worker
{
    /// <summary>Puts the footer in its busy stop state (the stop button shown and enabled): the MAAS machines' "Footer_UpdateState_ToBusyStop" worker.</summary>
    public class FooterToBusyStopWorker : IWorker
    {
        private readonly ISpinStopFooter _footer;

        public FooterToBusyStopWorker(ISpinStopFooter footer)
        {
            _footer = footer;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _footer.ToBusyStop();
            return Task.CompletedTask;
        }
    }
}
