using System.Collections.Generic;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Xml;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Core.Messaging;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Plays round messages on a scene through an executor file (its elements named as the messages
    /// are): one message at a time, each once the one before has ended; a message proceeded with
    /// interrupt set drops what is queued and stops what runs.
    /// </summary>
    public class QueueExecuterMessager
    {
        private readonly MiniGameExecute _execute;
        private readonly ContainerNode _scene;
        private readonly Queue<RoundMessage> _queue = new Queue<RoundMessage>();
        private bool _running;

        public QueueExecuterMessager(IResourceFactory resourceFactory, string executorPath, GameComponent scene)
        {
            // (No reader makes XML nodes: the file is read as bytes and parsed, as the video slots read their executors.)
            _execute = new MiniGameExecute(Xml.Load(new System.IO.MemoryStream(resourceFactory.Load<byte[]>(executorPath))).Root);
            _execute.OnExecuteEnded += (sender, args) => ProceedNext();
            _scene = scene as ContainerNode;
        }

        public void Proceed(RoundMessage message, bool interrupt)
        {
            if (interrupt)
            {
                _queue.Clear();
                _running = false;
                _execute.CleanUp(false);
            }

            _queue.Enqueue(message);
            if (!_running)
                ProceedNext();
        }

        public void Destroy()
        {
            _queue.Clear();
            _execute.Dispose();
        }

        private void ProceedNext()
        {
            _running = false;
            while (_queue.Count > 0 && !_running)
            {
                var message = _queue.Dequeue();
                _running = true;
                // An element the executor doesn't hold ends at once: the next message goes on.
                if (!_execute.Execute(_scene, message.Name, message))
                    _running = false;
            }
        }
    }
}
