using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Shared.Maas.Model.MysteryIconReplacement
{
    /// <summary>
    /// The icons an answer replaces: where, the icon shown before and the one put there.
    /// </summary>
    public class SlotMysteryIconReplacementsModel
    {
        public List<SlotIconReplacementModel> IconReplacements { get; set; } = new List<SlotIconReplacementModel>();

        /// <summary>The same replacements, under the name 376's progress reads them by.</summary>
        public List<SlotIconReplacementModel> MysteryIconReplacements => IconReplacements;
    }

    public class SlotIconReplacementModel
    {
        public Point Position { get; set; }
        public int FromIconId { get; set; }
        public int ToIconId { get; set; }
    }
}
