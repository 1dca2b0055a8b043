/*
 * Declares a tree that returns an XmasBall for an int position.
 */
namespace ZALVETIA.Common.UI.UserInterface.XmapMap
{
    public interface IXmasTree
    {
        XmasBall GetXmasBall(int position);
    }
}
