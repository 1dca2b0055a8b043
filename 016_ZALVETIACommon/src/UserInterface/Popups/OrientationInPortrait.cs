/*
 * Lists the two orientations, with Landscape as the zero default.
 */
namespace ZALVETIA.Common.UserInterface.Popups
{
    public enum OrientationInPortrait
    {
        Landscape,
        Portrait
    }
}
