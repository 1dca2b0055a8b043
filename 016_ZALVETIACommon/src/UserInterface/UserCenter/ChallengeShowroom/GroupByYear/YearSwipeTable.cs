using Evtero;
using Slots.Common.Models;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom.GroupByYear
{
    /// <summary>
    /// The showroom's years as a swipe table: a swipe up goes to the previous year, a swipe down
    /// to the next, as the year picker's buttons do.
    /// </summary>
    public class YearSwipeTable : SwipeTable
    {
        public YearSwipeTable(Game game, DataViewByIndexBinding binding, IScrollControlsBehavior controlsBehavior,
            Size itemSize, int yearsCount, bool looped = true)
            : base(game, binding, controlsBehavior, itemSize, yearsCount, looped)
        {
        }

        public void ClickUp() => CurrentIndex--;

        public void ClickDown() => CurrentIndex++;
    }
}
