using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Data
{
    /// <summary>
    /// A free spins popup's data from the last spin: the free spins it won (its new ones, else all it has) and the
    /// free spins' total win.
    /// </summary>
    public class FreeSpinsPopupDataProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public FreeSpinsPopupDataProvider(IResponseProvider<SpinResponse> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public FreeSpinsPopupDto GetPopupData(string popupId, bool closesByButton)
        {
            var response = _responseProvider.Current;
            return new FreeSpinsPopupDto
            {
                PopupId = popupId,
                FreeSpinsCount = response.NewFreeSpinsCount > 0 ? response.NewFreeSpinsCount : response.TotalFreeSpins,
                WinAmount = (long)response.FreeSpinsAmount,
                ClosesByButton = closesByButton
            };
        }
    }
}
