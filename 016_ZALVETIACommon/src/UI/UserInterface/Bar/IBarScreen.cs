/*
 * Declares the bar screen, a content view whose result is Unit, that redraws its milestones
 * against one shared progress value.
 */
using System.Collections.Generic;
using Evtero;
using ZALVETIA.Common.UI.UserInterface.Bar.Model;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.Bar
{ 
    /// <summary>
    /// Screen with Bar and progress.
    /// </summary>
    public interface IBarScreen : IContentViewWithResult<Unit>
    {
        #region Public functionality

        void UpdateMilestones(IList<BarMilestoneVo> milestones, int progress);

        #endregion
    }
}
