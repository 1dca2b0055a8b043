using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.MysteryIconReplacement
{
    /// <summary>
    /// The icons a MAAS answer replaces, by their position ("line,reel") on the field.
    /// </summary>
    public class SlotMysteryIconReplacementDto
    {
        public IDictionary<string, SlotIconReplacementDto> Replacements { get; set; }
    }

    public class SlotIconReplacementDto
    {
        public int FromIcon { get; set; }
        public int ToIcon { get; set; }
    }
}
