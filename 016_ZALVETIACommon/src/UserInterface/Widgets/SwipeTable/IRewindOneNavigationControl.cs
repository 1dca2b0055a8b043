using System;

namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// Next and previous buttons that move a paged view one page: they report their clicks and
    /// are enabled or disabled as the page allows.
    /// </summary>
    public interface IRewindOneNavigationControl
    {
        event Action NextClicked;

        event Action PreviousClicked;

        void SetNextState(bool isEnabled);

        void SetPreviousState(bool isEnabled);
    }
}
