using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Dto
{
    /// <summary>The collectors of a re-spin as the server tells them.</summary>
    public class Slot414CollectIconsDto
    {
        public List<Slot414CollectIconDto> Icons { get; set; }
    }

    /// <summary>A collector: its cell ("reel_X_Y") and the side it collects for.</summary>
    public class Slot414CollectIconDto
    {
        public string Position { get; set; }

        public string Side { get; set; }
    }
}
