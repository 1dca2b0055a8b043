using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Data.Calculator;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Data
{
    /// <summary>
    /// A free spins popup's data from the last spin: the free spins it won (its new ones, else all it has) and the
    /// free spins' total win; a machine that registers its own count (IFreeSpinQuantityCalculator) shows that.
    /// </summary>
    public class FreeSpinsPopupDataProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IFreeSpinQuantityCalculator _calculator;

        public FreeSpinsPopupDataProvider(IResponseProvider<SpinResponse> responseProvider, IFreeSpinQuantityCalculator calculator = null)
        {
            _responseProvider = responseProvider;
            _calculator = calculator;
        }

        public FreeSpinsPopupDto GetPopupData(string popupId, bool closesByButton)
        {
            var response = _responseProvider.Current;
            return new FreeSpinsPopupDto
            {
                PopupId = popupId,
                FreeSpinsCount = _calculator?.GetFreeSpinsCount(response)
                    ?? (response.NewFreeSpinsCount > 0 ? response.NewFreeSpinsCount : response.TotalFreeSpins),
                WinAmount = (long)response.FreeSpinsAmount,
                ClosesByButton = closesByButton
            };
        }
    }
}
