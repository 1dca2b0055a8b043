using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End
{
    /// <summary>
    /// The re-spins' end popup's data where the machine registers no provider of its own: the last spin's re-spins'
    /// win (accumulated over them), their count and its win type.
    /// </summary>
    public class DefaultEndReSpinsPopupDataProvider : IEndReSpinsPopupDataProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public DefaultEndReSpinsPopupDataProvider(IResponseProvider<SpinResponse> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public EndReSpinPopupDto GetPopupData()
        {
            var response = _responseProvider.Current;
            return new EndReSpinPopupDto(response.ReSpinAccumulatedWinAmount, response.TotalReSpins, response.WinType);
        }
    }
}
