using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.ReSpin
{
    /// <summary>
    /// The positions ("line,reel") of the icons a re-spin answer makes sticky.
    /// </summary>
    public class Slot336ReSpinNewStickyIconsDto
    {
        public List<string> Positions { get; set; }
    }
}
