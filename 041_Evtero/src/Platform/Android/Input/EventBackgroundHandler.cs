/*
 * Runs queued actions one at a time on a background task. Start sets the queue that the public
 * methods use, Add-style calls to HandleEvent(Action) feed it, and Stop marks it complete so the
 * worker exits once it has drained what is left.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Evtero.Platform.Android.Input
{
    public static class EventBackgroundHandler
    {
        private static BlockingCollection<Action> EventQueue;

        /// <summary>
        /// Each call replaces the queue and starts a new worker that reads only that queue.
        /// </summary>
        public static void Start()
        {
            var queue = new BlockingCollection<Action>();
            EventQueue = queue;

            Task.Run(() =>
            {
                HandleEvent(queue);
            });
        }

        public static void Stop()
        {
            EventQueue.CompleteAdding();
        }

        public static void HandleEvent(Action e)
        {
            // Actions handed in after Stop are dropped; the catch covers Stop landing between this
            // check and Add.
            if (EventQueue.IsAddingCompleted)
            {
                return;
            }

            try
            {
                EventQueue.Add(e);
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static void HandleEvent(BlockingCollection<Action> queue)
        {
            while (!queue.IsCompleted)
            {
                try
                {
                    // Take blocks until an item arrives and throws once the queue is completed and
                    // empty, after which the loop condition ends the worker.
                    var action = queue.Take();
                    // Exceptions from an action are swallowed so one failing action does not stop
                    // later ones.
                    action.Invoke();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
