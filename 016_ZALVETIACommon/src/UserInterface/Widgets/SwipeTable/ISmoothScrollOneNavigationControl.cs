using System;

namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// A control that asks its table to slide one page on, or one back, by itself (as a timer
    /// turns the pages).
    /// </summary>
    public interface ISmoothScrollOneNavigationControl
    {
        event Action ScrollToNext;

        event Action ScrollToPrevious;
    }
}
