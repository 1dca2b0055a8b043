using System;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom.GroupByYear
{
    /// <summary>
    /// The hint over the year picker that the years can be swiped; hidden at the first swipe.
    /// </summary>
    public interface IYearSwipeTooltip : IDisposable
    {
        AbstractNode Root { get; }

        bool IsTooltipShown { get; }

        void SwipeTooltip_Show();

        void SwipeTooltip_Hide();
    }
}
