/*
 * Bowl replacements keyed by string, each entry mapping one integer icon id (from) to another
 * (to).
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Progression
{
    public class Slot409BowlReplacementDto
    {
        public IDictionary<string, Slot409ReplacementDto> Replacements { get; set; }
    }
    
    public class Slot409ReplacementDto
    {
        public int FromIcon { get; set; }
        public int ToIcon { get; set; }
    }
}
