/*
 * Holds read-only display options for the top panel, set once through the constructor. The
 * parameterless constructor leaves both flags false and HiddenGroupIds null, as does omitting the
 * array argument, so readers must allow a null list. The array is stored as passed, so later
 * changes the caller makes to it show through.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.TopPanel
{
    public class TopPanelUiSettings 
    {
        public bool IsGroupUpperCase { get; }
        public bool IsCompletedTextParentalCase { get; }
        public int[] HiddenGroupIds { get; }

        public TopPanelUiSettings()
        {
        }

        public TopPanelUiSettings(bool isGroupUpperCase, bool isCompletedTextParentalCase, int[] hiddenGroupIds = null)
        {
            IsGroupUpperCase = isGroupUpperCase;
            IsCompletedTextParentalCase = isCompletedTextParentalCase;
            HiddenGroupIds = hiddenGroupIds;
        }
    }
    // class TopPanelUiSettings
}
// namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.TopPanel
