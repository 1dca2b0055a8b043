/*
 * Declares a disposable round whose Load takes a ContainerNode scene and an IRoundMessage and
 * returns a Task, alongside Start, Pause, Stop, Unload and start and finish animations. It reports
 * through OnEnded, OnFihished and OnSendMessage, the latter two carrying an IGameMessage, and
 * exposes alignment, type and dim data for placing its Scene.
 */
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions;
using Evtero.Scene.V3;
using Evtero.Utils;
using System;
using System.Threading.Tasks;

namespace MinigameEngine.Infrastructure.Interface
{
    public interface IRound : IDisposable
    {
        event EventHandler OnEnded;
        event EventHandler<IGameMessage> OnFihished;
        event EventHandler<IGameMessage> OnSendMessage;

        ContainerNode Scene { get; }
        string SceneFile { get; }
        SceneAlign SceneAlign { get; }
        RoundType Type { get; }
        RoundReturn Return { get; }
        bool IsStarted { get; }
        bool Jump { get; }
        double DimPercent { get; }
        Task Load(ContainerNode scene, IRoundMessage message);
        void Unload();
        void ProceedMessage(IRoundMessage message);
        void Pause();
        void Start();
        void Stop(bool cleanup);
        void PlayFinishAnimation(IRoundMessage message);
        void PlayStartAnimation(IRoundMessage message);
        SelectionInfo GetSelectionInfo();
    }
}
