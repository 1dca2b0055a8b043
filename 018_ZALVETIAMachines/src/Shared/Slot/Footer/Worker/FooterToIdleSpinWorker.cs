using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Shared.Slot.Footer.Worker
{
    /// <summary>Puts the footer in its idle spin state (the spin button shown and enabled): the MAAS machines' "Footer_UpdateState_ToIdleSpin" worker.</summary>
    public class FooterToIdleSpinWorker : IWorker
    {
        private readonly ISpinStopFooter _footer;

        public FooterToIdleSpinWorker(ISpinStopFooter footer)
        {
            _footer = footer;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _footer.ToIdleSpin();
            return Task.CompletedTask;
        }
    }
}
