using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins
{
    /// <summary>
    /// The icons a MAAS answer replaces on the field: each by its position's key (as the server writes positions,
    /// "x_row_column"), with the icon it becomes, as the 4xx machines' replacement providers read them.
    /// </summary>
    public class Slot355ReplacementsDto
    {
        public Dictionary<string, Slot355ReplacementDto> Replacements { get; set; }
    }

    /// <summary>One replaced icon: the icon it becomes.</summary>
    public class Slot355ReplacementDto
    {
        public int toIcon { get; set; }
    }
}
