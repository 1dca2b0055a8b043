using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Data;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Providers
{
    /// <summary>
    /// The free spins' trigger popup's data from the last spin: its free spins, the frames a played wheel carries
    /// into them (none where no wheel was played), closed by its button.
    /// </summary>
    public class Slot450StartFreeSpinsPopupDataProvider
    {
        private const string PopupId = "start_freespins";

        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        private readonly ISlot450WheelDataProvider _wheelDataProvider;

        public Slot450StartFreeSpinsPopupDataProvider(IResponseProvider<Slot450MaasSpinModel> responseProvider,
            ISlot450WheelDataProvider wheelDataProvider)
        {
            _responseProvider = responseProvider;
            _wheelDataProvider = wheelDataProvider;
        }

        public Slot450StartFreeSpinsPopupDto GetPopupData()
        {
            return new Slot450StartFreeSpinsPopupDto
            {
                PopupId = PopupId,
                FreeSpinsCount = _responseProvider.Current?.TotalFreeSpinCount ?? 0,
                WinAmount = _responseProvider.Current?.FreeSpinAccumulatedWin ?? 0,
                FramesCount = _wheelDataProvider.GetFramesCount(),
                ClosesByButton = true
            };
        }
    }
}
