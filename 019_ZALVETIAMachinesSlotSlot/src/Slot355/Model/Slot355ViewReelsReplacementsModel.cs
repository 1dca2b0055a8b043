using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Model
{
    /// <summary>
    /// The icons an answer replaces on the field: each by its reel, line and the icon it becomes.
    /// </summary>
    public class Slot355ViewReelsReplacementsModel
    {
        public Slot355ViewReelsReplacementsModel(List<IconIndex> replacements)
        {
            Replacements = replacements;
        }

        public List<IconIndex> Replacements { get; }
    }
}
