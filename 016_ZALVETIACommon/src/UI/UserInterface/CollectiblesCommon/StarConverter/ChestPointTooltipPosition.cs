/*
 * Tooltip placement for a chest point, Up as 0 and Down as 1.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.StarConverter
{
    public enum ChestPointTooltipPosition
    {
        Up = 0,
        Down = 1
    }
}
