using Slots.Common;
using ReSpins = ReelsEngine.EventArgs.ReSpins;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// The footer of a machine with re-spins (62's, on the <c>FooterComponentWithReSpin</c> footer scene): its footer
    /// is in re-spin mode from the re-spins' start (or their recovery) to their end.
    /// </summary>
    public class FooterComponentWithReSpin : FooterComponent, IListener<ReSpins.Start>, IListener<ReSpins.Recovery>,
        IListener<ReSpins.End>
    {
        public void Handle(ReSpins.Start message)
        {
            _footer.SetReSpinMode(true);
        }

        public void Handle(ReSpins.Recovery message)
        {
            _footer.SetReSpinMode(true);
        }

        public void Handle(ReSpins.End message)
        {
            _footer.SetReSpinMode(false);
        }
    }
}
