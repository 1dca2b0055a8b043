using System;
using System.Threading.Tasks;
using Evtero.Input;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom.GroupByYear
{
    /// <summary>
    /// The page of one year of the showroom: its badge and the content it holds.
    /// </summary>
    public interface IGroupContainer : IDisposable
    {
        event Action<SwipeDirection> SwipeContent;

        event Action Hidden;

        AbstractNode Root { get; }

        int YearIndex { get; }

        void PostInitialize(int yearIndex, IGroupContent groupContent);

        T GetGroupContent<T>() where T : IGroupContent;

        Task HideContentAsync();

        void BadgeState_Up();

        void BadgeState_Down();

        void BadgeState_Static();
    }

    /// <summary>
    /// The content of a year's page.
    /// </summary>
    public interface IGroupContent : IDisposable
    {
        AbstractNode Root { get; }
    }
}
