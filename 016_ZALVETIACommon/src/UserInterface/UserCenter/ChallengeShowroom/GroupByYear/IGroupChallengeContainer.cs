using System;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom.GroupByYear
{
    /// <summary>
    /// A showroom panel that browses its rewards' groups by year: the year shown, its change, and
    /// the group containers swapped in as it changes.
    /// </summary>
    public interface IGroupChallengeContainer : IRewardChallengeContainer
    {
        event Action<int> YearChanged;

        int CurrentYearIndex { get; }

        bool IsGroupContainerPresent { get; }

        void EnableNavigation();

        Task RemoveCurrentGroupContainerAsync();

        void AddNewGroupContainer(IGroupContainer newGroupContainer);

        void DisposeOldGroupContainer();
    }
}
