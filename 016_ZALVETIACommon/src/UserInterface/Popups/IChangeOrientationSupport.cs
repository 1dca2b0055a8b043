/*
 * Declares a single property reporting the OrientationInPortrait value for an implementer.
 */
namespace ZALVETIA.Common.UserInterface.Popups
{
    public interface IChangeOrientationSupport
    {
        OrientationInPortrait OrientationInPortrait { get; }
    }
}
