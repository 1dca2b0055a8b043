/*
 * Scene-based sub-game contract with EventHandler events, lifecycle methods, access to the content
 * path and sound manager, result display and selection rollback.
 */
using Slots.Common;
using Evtero.Content;
using Evtero.Scene.V2;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using System;

namespace ZALVETIA.Machines.Minigame.MiniGame9.MiniGame
{
    interface ISubGame9
    {
        event EventHandler<ItemSelectedEventArgs> ItemSelected;
        event EventHandler AnimationTransition;
        event EventHandler AnimationFinished;

        /// <summary>
        /// Unlike ISubGame14.Create, this takes an extra integer coefficent and no root scene.
        /// </summary>
        void Create(SlotsGame game, IContentManager cm, BonusLevelResponse response, 
            MinigameStartParams startParams, int coefficent);
        void Start();
        void Destroy();

        SceneObject Scene { get; }
        string ContentPath { get; }
        ZALVETIA.Machines.Sound.ISoundManager Manager { get; }

        void ShowResult(BonusLevelResponse response, int localSelection);
        /// <summary>
        /// Receives both a user selection and a local selection index.
        /// </summary>
        void RollbackSelectionChanges(int userSelection, int localSelection);
    }
}
