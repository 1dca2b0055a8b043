/*
 * Re-spin start popup setup takes an int maximum and a long current count, with a Show event.
 */
using System;

namespace ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.Start
{
    public interface IStartReSpinPopup
    {
        event Action Show; 
        
        void Init(int maxReSpinAmount, long currentReSpins);
    }
}
