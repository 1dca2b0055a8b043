using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Model
{
    /// <summary>
    /// The linked icons of an answer: the ones linked and unlinked by it and those linked and unlinked before.
    /// </summary>
    public class Slot442LinkingFeatureModel
    {
        public List<IconIndex> NewLinkedPositions { get; set; }

        public List<IconIndex> PreviousLinkedPositions { get; set; }

        public List<IconIndex> NewUnlinkedPositions { get; set; }

        public List<IconIndex> PreviousUnlinkedPositions { get; set; }
    }
}
