using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.StartSlot;

namespace ZALVETIA.Machines.Slot.Slot.Slot278
{
    /// <summary>
    /// The start popup's validator the machines that name it register (442's module; 278 has no folder): the popup
    /// shows on a plain start, not where the start resumes free spins or re-spins.
    /// </summary>
    public class Slot278StartSlotPopupValidator : IStartSlotPopupValidator
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public Slot278StartSlotPopupValidator(IResponseProvider<SpinResponse> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public bool IsValid()
        {
            var response = _responseProvider.Current;
            return response == null || ((response.FreeSpins == null || response.FreeSpins.Count <= 0) && response.ReSpinCount <= 0);
        }
    }
}
