/*
 * Mutable settings shared across these components. Character starts as Robin's id, and
 * With2WildModeId serves both as the two-wild mode id and as the divisor for mode ids.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
    class RobinHoodReelParams
    {
        public readonly int Robin = 3;
        public readonly int Marian = 4;
        public readonly int Sheriff = 5;
        public readonly int Tuck = 6;

        public List<int> Characters;
        public int Character = 3;

        public List<int> RespinnedReels;

        public int CharacterOnReels = 14;
        public int RhombusEmptyIcons = 16;

        public int WildId;
        public int BonusId;

        public bool With2WildReels;

        public int With2WildModeId = 4;
    }
}
