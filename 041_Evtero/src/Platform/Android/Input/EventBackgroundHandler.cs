using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Evtero.Platform.Android.Input
{
    public static class EventBackgroundHandler
    {
        private static BlockingCollection<Action> EventQueue;

        /// <summary>
        /// Each call replaces the queue and starts a new worker that reads the static field on
        /// every pass.
        /// </summary>
        public static void Start()
        {
            EventQueue = new BlockingCollection<Action>();

            Task.Run(() =>
            {
                HandleEvent();
            });
        }

        public static void Stop()
        {
            EventQueue.CompleteAdding();
        }

        public static void HandleEvent(Action e)
        {
            if (EventQueue.IsAddingCompleted)
            {
                return;
            }

            EventQueue.Add(e);
        }

        /// <summary>
        /// Runs actions one at a time, in the order they were added. An exception from an action is
        /// caught, so later events still run.
        /// </summary>
        private static void HandleEvent()
        {
            while (!EventQueue.IsAddingCompleted)
            {
                try
                {
                    // Blocks until an action arrives. Once adding is completed and the queue is
                    // empty, this throws, the catch absorbs it, and the loop ends.
                    var action = EventQueue.Take();
                    action.Invoke();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
