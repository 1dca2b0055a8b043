/*
 * Declares a disposable minigame controller driven by Start, Stop, Pause and ProceedMessage, with
 * LoadRound returning a Task, and reporting progress through round-ready, round-loaded,
 * user-selection and game-ended events.
 */
using MinigameEngine.Infrastructure.Messaging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MinigameEngine.Infrastructure.Interface
{
    public interface IMiniGame : IDisposable
    {
        event EventHandler<RoundReadyEventArgs> OnRoundReady;
        event EventHandler<IGameMessage> OnGameEnded;
        event EventHandler<SelectionEventArgs> OnUserSelection;
        event EventHandler OnRoundLoaded;
        IRound CurrentRound { get; }
        int CurrentRoundIndex { get; }
        int LastRoundIndex { get; }
        bool IsBusy { get; }

        /// <summary>
        /// Callers may omit messages, in which case null is passed.
        /// </summary>
        void Start(INextRoundMessage initMessage, IEnumerable<IMessageCore> messages = null);
        void Stop();
        void Pause(bool pause);
        void ProceedMessage(IMessageCore message, bool forse = false);
        Task LoadRound(INextRoundMessage initMessage, bool isDisplayNextRound);
        SelectionInfo GetSelectionInfo(int i);

    }
}
