/*
 * One mini-game round: Create builds it from content, a bonus level response, sound and start
 * parameters, or Restore rebuilds it from a saved response; StartSelectedAnimation plays a pick
 * and FinishAnimationCompleted is raised once its finishing animation completes.
 */
using System;
using ZALVETIA.Machines.Sound;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public interface IMiniGameRound : IDisposable
    {
        event EventHandler FinishAnimationCompleted;
        void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false);
        void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams);
        GameComponent Scene { get; }
        RoundItem GetItemByIndex(int index);
        ISoundManager SoundManager { get; }
        void Restore(BonusLevelResponse mBonusStartGameMessage);
    }
}
