using Evtero;
using Slots.Common.Models;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// The swipe table of the tutorial popups, made with the screen's manager beside the table's
    /// own arguments.
    /// </summary>
    public class SwipeTableTutorial : SwipeTable
    {
        public SwipeTableTutorial(ScreenManager screenManager, Game game, DataViewByIndexBinding binding,
            IScrollControlsBehavior controlsBehavior, Size itemSize, int pagesCount, bool looped = true)
            : base(game, binding, controlsBehavior, itemSize, pagesCount, looped)
        {
            ScreenManager = screenManager;
        }

        public ScreenManager ScreenManager { get; }
    }
}
