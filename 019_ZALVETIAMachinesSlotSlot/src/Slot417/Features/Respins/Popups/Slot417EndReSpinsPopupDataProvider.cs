/*
 * Supplies the end-of-respins popup with three values: the accumulated respin win, the total
 * respin count and the win type. GetPopupData reads them from the current spin response each time
 * it is called, so it reflects whichever response is current at that moment.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Popups
{
    public class Slot417EndReSpinsPopupDataProvider : IEndReSpinsPopupDataProvider
    {
        private readonly IResponseProvider<SpinResponse> _spinResponse;

        public Slot417EndReSpinsPopupDataProvider(IResponseProvider<SpinResponse> spinResponse)
        {
            _spinResponse = spinResponse;
        }

        public EndReSpinPopupDto GetPopupData()
        {
            return new EndReSpinPopupDto(
                _spinResponse.Current.ReSpinAccumulatedWinAmount,
                _spinResponse.Current.TotalReSpins, 
                _spinResponse.Current.WinType);
        }
    }
}
