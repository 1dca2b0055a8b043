/*
 * Builds the end-of-respins popup data from the current spin response at call time. It passes the
 * accumulated respin win converted to double, the total respins and the win type.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Popups;

public class Slot455EndReSpinsPopupDataProvider : IEndReSpinsPopupDataProvider
{
    private readonly IResponseProvider<SpinResponse> _spinResponse;

    public Slot455EndReSpinsPopupDataProvider(IResponseProvider<SpinResponse> responseProvider)
    {
        _spinResponse = responseProvider;
    }

    public EndReSpinPopupDto GetPopupData()
    {
        return new EndReSpinPopupDto((double)_spinResponse.Current.ReSpinAccumulatedWinAmount, _spinResponse.Current.TotalReSpins,
            _spinResponse.Current.WinType);
    }
}
