using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins
{
    /// <summary>
    /// The icons a MAAS answer makes sticky: their positions on the field, as the server writes
    /// positions ("row_column").
    /// </summary>
    public class Slot355NewStickyIconsDto
    {
        public List<string> Positions { get; set; }
    }
}
