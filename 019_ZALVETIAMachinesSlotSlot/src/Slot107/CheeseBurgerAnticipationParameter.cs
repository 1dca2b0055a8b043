using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot107
{
    /// <summary>
    /// The anticipation that 107's engines share as they stop one after another (used by its stop action and
    /// helper): the success attempts counted so far by each anticipation icon, each engine's anticipators of its last
    /// success (all disabled once an icon is locked), and the icons locked by a reel that lacked them.
    /// </summary>
    internal class CheeseBurgerAnticipationParameter
    {
        private readonly bool[] _locked;

        public CheeseBurgerAnticipationParameter(int anticipationIconsCount)
        {
            _locked = new bool[anticipationIconsCount];
            AllSuccessAttempts = new int[anticipationIconsCount];
        }

        public int[] AllSuccessAttempts { get; set; }

        public Dictionary<ReelEngine, List<AbstractIntervalAction>> StopAttemptsActivators { get; } =
            new Dictionary<ReelEngine, List<AbstractIntervalAction>>();

        /// <summary>Locks the icon's anticipation once a reel lacks it; a later reel does not unlock it.</summary>
        public void TrySetLocked(int index, bool locked)
        {
            if (locked)
            {
                _locked[index] = true;
            }
        }

        public bool IsLocked(int index)
        {
            return _locked[index];
        }
    }
}
