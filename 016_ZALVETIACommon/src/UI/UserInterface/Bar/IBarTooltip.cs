/*
 * Declares the bar tooltip: progress as floats, multipliers, an awaitable progress animation,
 * visibility and button enabling.
 */
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.Bar
{ 
    public interface IBarTooltip
    {
        #region Public functionality

        void UpdateProgress(float current, float target);
        
        void UpdateMultiplier(double multiplier);
        
        void UpdateNextMilestone(double multiplier);

        /// <summary>
        /// Returns a Task, so callers can await the animation before their next step.
        /// </summary>
        Task AnimateProgressAsync();

        void ShowTooltip();

        void HideTooltip();
        
        void EnableButtons();
        
        void DisableButtons();
        
        #endregion
    }
}
