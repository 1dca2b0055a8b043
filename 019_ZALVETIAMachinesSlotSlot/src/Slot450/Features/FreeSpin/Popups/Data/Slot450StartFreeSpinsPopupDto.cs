using ZALVETIA.Machines.Shared.Popups.FreeSpins.Data;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Data
{
    /// <summary>The free spins' trigger popup's data: the separate popups' and the frames carried into the free spins.</summary>
    public class Slot450StartFreeSpinsPopupDto : FreeSpinsPopupDto
    {
        public int FramesCount { get; set; }
    }
}
