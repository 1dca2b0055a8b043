/*
 * Re-spin start popup that raises Showed; Init takes the maximum re-spins as an int but the
 * current re-spins as a long.
 */
using System;

namespace ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.SplitedPopups.Start
{
    public interface IStartReSpinPopup
    {
        event Action Showed;

        void Init(int maxReSpinAmount, long currentReSpins);
    }
}
