/*
 * Extends the separated-minigame contract with scene initialization and two events typed by the
 * delegates below.
 */
using ZALVETIA.Machines.Minigame.MiniGame196;
using Evtero.Components;
using MinigameEngine.Core.Messaging;
using Slots.Common.API.Model.Machine;
namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame231
{
    public interface ISeparatedMiniGame231<TBonusResponse> : ISeparatedMiniGame<TBonusResponse>
    {
        event StartFreeSpins OnStartFreeSpins;
        event StartNextRound OnStartNextRound;
        void Initialize(TBonusResponse response, GameComponent scene);
    }

    public delegate void StartFreeSpins(int freeSpinsMode, int freeSpinsCount, int currentProgress);
    /// <summary>
    /// This delegate returns a value, so when several handlers are attached, a direct invoke
    /// returns only the last handler's message.
    /// </summary>
    public delegate NextRoundMessage StartNextRound(Slot231BonusResponse response);
}
