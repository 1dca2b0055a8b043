/*
 * Declares the disposable shrinking mission card, which exposes its card node and button, an
 * awaited ShrinkAsync and synchronous state calls. It also declares the mission popup close
 * actions None and StartMission.
 */
using System;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission
{
    public interface IInfinityChallengeShrinkingCard : IDisposable
    {
        ContainerNode CardNode { get; }
        ButtonNode MissionCardButton { get; }
        Task ShrinkAsync();
        void MissionCard_Idle();
        void MissionCard_Hide();
        void MissionCard_Shrink();
        void SceneShrinkingCardRoot_Mega();
    }

    public enum InfinityChallengeMissionPopupCloseAction
    {
        None,
        StartMission
    }
}
