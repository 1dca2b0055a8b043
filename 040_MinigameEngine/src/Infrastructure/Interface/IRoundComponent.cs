/*
 * Declares the base contract for disposable pieces of a round, each exposing a ContainerNode
 * Source, with two extensions adding a share flag and a total win.
 */
using System;
using Evtero.Scene.V3;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Interface
{
    public interface IRoundComponent : IDisposable
    {
        ContainerNode Source { get; }
        bool Enable { get; set; }
        void ProceedMessage(IMessageCore message);
        void Start();
    }

    public interface IShareComponent : IRoundComponent
    {
        bool IsShare { get; }
    }

    public interface ITotalWinComponent : IRoundComponent
    {
        int TotalWin { get; }
    }
}
