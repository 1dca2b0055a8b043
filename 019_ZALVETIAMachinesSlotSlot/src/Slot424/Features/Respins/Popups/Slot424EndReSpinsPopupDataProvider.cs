/*
 * Builds the end-of-respins popup data from the current spin model. It passes the win amount cast
 * to double, a fixed 0 as the second argument, and the win type converted through the String
 * extension.
 */
using Evtero.Ext;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Popups
{
    public class Slot424EndReSpinsPopupDataProvider : IEndReSpinsPopupDataProvider
    {
        private readonly IResponseProvider<Slot424MaasSpinModel> _responseProvider;

        public Slot424EndReSpinsPopupDataProvider(IResponseProvider<Slot424MaasSpinModel> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public EndReSpinPopupDto GetPopupData()
        {
            return new EndReSpinPopupDto((double) _responseProvider.Current.WinAmount, 0,
                _responseProvider.Current.WinType.String());
        }
    }
}
