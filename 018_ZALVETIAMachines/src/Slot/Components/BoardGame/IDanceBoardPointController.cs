using Evtero.Actions.Interval;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>
    /// Point on the way of character controller
    /// </summary>
    public interface IDanceBoardPointController
    {
        /// <summary>
        /// Point index
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Is point controller enabled
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Is point upgraded (has feature)
        /// </summary>
        bool IsUpgraded { get; set; }

        /// <summary>
        /// Root node of point controller (combined with other views)
        /// </summary>
        AbstractNode Pivot { get; }

        /// <summary>
        /// Feature type, that means for a some combination this point has
        /// </summary>
        DanceBoardFeatureType FeatureType { get; }
        
        /// <summary>
        /// Highlight action
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        AbstractIntervalAction GetHighlightAction(bool value);
        
        /// <summary>
        /// Get win action
        /// </summary>
        /// <returns></returns>
        AbstractIntervalAction GetWinAction();
    }
}
