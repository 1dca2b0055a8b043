using System;
using ZALVETIA.Common.UserInterface.Popups.LevelUp;

namespace ZALVETIA.Common.UI.UserInterface.Popups.LevelUp
{
    /// <summary>
    /// Interface for Machine Unlocked toaster
    /// </summary>
    public interface IMachineUnlockedToasterV2 : ILevelUpToaster
    {
        event Action PlayNow;

        /// <summary>
        /// The comment on the next line is kept as given.
        /// </summary>
        int SlotId { get; }                                                   // Slot Id of newly unlocked machine
    }
}
