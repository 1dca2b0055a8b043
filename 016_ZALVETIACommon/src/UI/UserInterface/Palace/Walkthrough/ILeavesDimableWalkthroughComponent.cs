/*
 * Adds synchronous FastDim and FastUndim next to the awaitable dim and undim calls.
 */
namespace ZALVETIA.Common.UI.UserInterface.Palace.Walkthrough
{
    public interface ILeavesDimableWalkthroughComponent : IDimableWalkthroughComponent
    {
        void FastDim();
        void FastUndim();
    }
}
