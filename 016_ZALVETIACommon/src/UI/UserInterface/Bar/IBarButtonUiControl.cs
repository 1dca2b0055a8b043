/*
 * Declares a bar button that raises Click, shows integer progress and the current and next
 * multipliers, and hides or shows its content apart from the button itself.
 */
using System;

namespace ZALVETIA.Common.UI.UserInterface.Bar
{ 
    public interface IBarButtonUiControl
    {
        #region Public properties

        event Action Click;

        #endregion

        #region Public functionality

        /// <summary>
        /// Current and target are ints here, while IBarTooltip.UpdateProgress takes floats.
        /// </summary>
        void UpdateProgress(int current, int target);
        
        void UpdateCurrentMultiplier(double multiplier, double nextMultiplier);

        void ShowContent();

        void HideContent();

        void ShowButton();

        void HideButton();
        
        #endregion
    }
}
