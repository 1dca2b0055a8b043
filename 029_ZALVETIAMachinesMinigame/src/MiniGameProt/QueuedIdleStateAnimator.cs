using System;
using System.Collections.Generic;
using System.Threading;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Minigame.MiniGameProt
{
    /// <summary>
    /// Plays the idle animation of a game's items one after another: after a random pause
    /// (between the min and max delays, ms, counted on the frame pulse) the first item of the
    /// queue plays and goes to its end. Clear empties the queue; the token ends the animator.
    /// </summary>
    public class QueuedIdleStateAnimator
    {
        private readonly IFramePulse _pulse;
        private readonly CancellationToken _token;
        private readonly int _minDelay;
        private readonly int _maxDelay;
        private readonly Queue<HatIdleStateItem> _items = new Queue<HatIdleStateItem>();
        private readonly Random _random = new Random();
        private float _wait;
        private bool _started;

        public QueuedIdleStateAnimator(IFramePulse pulse, CancellationToken token, int minDelay, int maxDelay)
        {
            _pulse = pulse;
            _token = token;
            _minDelay = minDelay;
            _maxDelay = Math.Max(minDelay, maxDelay);
        }

        public void AddItem(HatIdleStateItem item)
        {
            _items.Enqueue(item);
        }

        public void StartAnimationQueue()
        {
            if (_started || _token.IsCancellationRequested)
            {
                return;
            }
            _started = true;
            _wait = NextDelay();
            _pulse.FramePulsate += OnFramePulsate;
        }

        public void Clear()
        {
            _items.Clear();
        }

        private float NextDelay()
        {
            return _random.Next(_minDelay, _maxDelay + 1);
        }

        private void OnFramePulsate(float frameTime)
        {
            if (_token.IsCancellationRequested)
            {
                _pulse.FramePulsate -= OnFramePulsate;
                _started = false;
                return;
            }
            _wait -= frameTime;
            if (_wait > 0f)
            {
                return;
            }
            _wait = NextDelay();
            if (_items.Count == 0)
            {
                return;
            }
            var item = _items.Dequeue();
            item.PlayIdle();
            _items.Enqueue(item);
        }
    }

    /// <summary>An item (a hat) whose state machine plays its idle animation on the "idle" event.</summary>
    public class HatIdleStateItem
    {
        public const string IdleEvent = "idle";

        private readonly AbstractNode _node;

        public HatIdleStateItem(AbstractNode node)
        {
            _node = node;
        }

        public void PlayIdle()
        {
            _node?.PostStateMachineEvent(IdleEvent);
        }
    }
}
