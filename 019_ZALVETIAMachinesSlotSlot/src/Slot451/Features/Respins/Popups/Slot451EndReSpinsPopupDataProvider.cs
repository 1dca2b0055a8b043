using Evtero.Ext;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Popups
{
    /// <summary>
    /// The end of re-spins popup's data (as 424's): the re-spins' accumulated win the answer
    /// holds (the spin's win where it holds none) and its win type.
    /// </summary>
    public class Slot451EndReSpinsPopupDataProvider : IEndReSpinsPopupDataProvider
    {
        private readonly IResponseProvider<Slot451MaasSpinModel> _responseProvider;

        public Slot451EndReSpinsPopupDataProvider(IResponseProvider<Slot451MaasSpinModel> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public EndReSpinPopupDto GetPopupData()
        {
            var current = _responseProvider.Current;
            return new EndReSpinPopupDto(current.ReSpinAccumulatedWin?.Value ?? current.WinAmount, 0, current.WinType.String());
        }
    }
}
