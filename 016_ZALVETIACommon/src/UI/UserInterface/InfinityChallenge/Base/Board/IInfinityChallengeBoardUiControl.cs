/*
 * Infinity challenge board control that exposes its root, spots, avatar and mission card holders,
 * and its board type. It switches between start, progress and finish states, and only the finish
 * state is awaited. It opens reward or mission cards asynchronously, is disposable and also
 * implements IBackgroundSound.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UserInterface;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board
{
    public interface IInfinityChallengeBoardUiControl: IDisposable, IBackgroundSound
    {
        event Action MissionCardClicked;

        AbstractNode RootNode { get; }
      
        IList<ControlNode> Spots { get; }

        Task OpenRewardCardAsync();

        Task OpenMissionCardAsync();
        ContainerNode UserAvatarHolder { get; }
        ContainerNode MissionCardHolder { get; }
        InfinityChallengeBoardType BoardType { get; }

        void ActivateStartState();
        Task ActivateFinishState();
        void ActivateProgressState();
        /// <summary>
        /// BoardMissionCardClicked is a method that callers invoke, and it is separate from the
        /// MissionCardClicked event.
        /// </summary>
        void BoardMissionCardClicked();
    }
}
