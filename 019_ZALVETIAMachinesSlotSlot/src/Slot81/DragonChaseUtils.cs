/*
 * Holds dragon feature state in one lazily created instance that every caller of Create shares. It
 * maps free-spin mode ids to dragon modes and to static-dragon state names. CheckForWilds must run
 * on each spin result before DragonMode is read.
 */
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal class DragonChaseUtils
    {
        private static DragonChaseUtils _instance;

        private DragonChaseUtils()
        {
        }

        public static DragonChaseUtils Create()
        {
            return _instance ?? (_instance = new DragonChaseUtils());
        }

        public DragonsFreeSpinsMode DragonMode { get; private set; }
        public bool IsStartFreeDragon { get; set; }

        /// <summary>
        /// Zero remaining spins or a non-positive id give None; id 1 gives One, and 2 or more give
        /// Double.
        /// </summary>
        public DragonsFreeSpinsMode GetFreeSpinsMode(int freeSpinsId, int count)
        {
            if (count == 0 || freeSpinsId <= 0)
                return DragonsFreeSpinsMode.None;

            return GetDraginsMode(freeSpinsId);
        }

        private DragonsFreeSpinsMode GetDraginsMode(int freeSpinsId)
        {
            if (freeSpinsId <= 1)
                return DragonsFreeSpinsMode.One;
            return DragonsFreeSpinsMode.Double;
        }

        /// <summary>
        /// Any result with wild ids gets a dragon: Double only when the mode id equals Double's
        /// value, otherwise One. A null result, null info or empty list gives None.
        /// </summary>
        public void CheckForWilds(SpinResult spinResult)
        {
            if (spinResult?.wildIconInfo != null &&
                spinResult.wildIconInfo.wildIds != null
                    && spinResult.wildIconInfo.wildIds.Count > 0)
            {
                DragonMode = spinResult.freeSpinModeId == (int) DragonsFreeSpinsMode.Double
                    ? DragonsFreeSpinsMode.Double
                    : DragonsFreeSpinsMode.One;

                return;
            }

            DragonMode = DragonsFreeSpinsMode.None;
        }

        /// <summary>
        /// Any value other than One or Double falls back to gold.
        /// </summary>
        public string GetDragonStateName(int freeSpinsMode)
        {
            switch (freeSpinsMode)
            {
                case (int) DragonsFreeSpinsMode.One:
                    return "blue";
                case (int) DragonsFreeSpinsMode.Double:
                    return "double";
                default:
                    return "gold";
            }
        }
    }
}
