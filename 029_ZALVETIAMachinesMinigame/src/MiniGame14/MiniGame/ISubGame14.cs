/*
 * Declares a scene-based sub-game contract made of lifecycle methods, three events, result
 * display, and accessors for the winning popup, the start video and the popup delay.
 */
using Evtero.Content;
using Evtero.Scene.V2;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using System;
using Evtero.Scene.V1;

namespace ZALVETIA.Machines.Minigame.MiniGame14.MiniGame
{
    interface ISubGame14
    {
        event Action<int> ItemSelected;
        event Action<bool> ControlsEnabled;
        event Action AnimationFinished;

        void Create(SlotsGame game, IContentManager cm, BonusLevelResponse response, MinigameStartParams startParams, SceneObject rootScene);
        void Start();
        void Destroy();

        SceneObject Scene { get; }

        string GetContentPath();
        /// <summary>
        /// Takes both the response and a local selection index.
        /// </summary>
        void ShowResult(BonusLevelResponse response, int localSelection);

        SceneObject GetWinningPopup();
        VideoSceneObject GetStartVideo();
        double GetWinningPopupDelay();
    }
}
