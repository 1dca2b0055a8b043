/*
 * Static thread checks built on two registered thread environments, plus assertion-style helpers
 * that all route through the private Assert. Initialize must run before GetThreadType or
 * EnsureThread, because both read MainThread and GameThread and would dereference null otherwise.
 * Thread identity is judged only by comparing Environment.CurrentManagedThreadId with the
 * registered ids, and any thread matching neither counts as Background.
 */
using Evtero.Threading;
namespace Evtero.Src.Utils
{
    using System;

    public class Guard
    {
        /// <summary>
        /// Process-wide state that only Initialize writes. Every caller shares the same pair.
        /// </summary>
        private static IThreadEnvironment MainThread;
        private static IThreadEnvironment GameThread;

        public static Guard.ThreadType GetThreadType()
        {
            int managedThreadId = Environment.CurrentManagedThreadId;
            // Game is checked first, so after the single-thread Initialize, where both ids are
            // equal, this returns Game and never Main.
            if (managedThreadId == GameThread.ManagedThreadId)
            {
                return ThreadType.Game;
            }
            if (managedThreadId == MainThread.ManagedThreadId)
            {
                return ThreadType.Main;
            }
            return ThreadType.Background;
        }

        public static void EnsureThread(Guard.ThreadType threadType, string additionalMessage = "")
        {
            int managedThreadId = Environment.CurrentManagedThreadId;
            switch (threadType)
            {
                case ThreadType.Game:
                    Assert(GameThread.ManagedThreadId == managedThreadId, "Method should be called on Game thread: " + additionalMessage);
                    break;

                case ThreadType.Main:
                    Assert(MainThread.ManagedThreadId == managedThreadId, "Method should be called on Main thread: " + additionalMessage);
                    break;

                case ThreadType.Background:
                    // With one shared thread, this condition is false on that thread and true on
                    // every other thread.
                    Assert((managedThreadId != MainThread.ManagedThreadId) && (managedThreadId != GameThread.ManagedThreadId), "Method should be called on Background thread: " + additionalMessage);
                    break;
            }
        }

        public static void Initialize(IThreadEnvironment mainThread, IThreadEnvironment gameThread)
        {
            MainThread = mainThread;
            GameThread = gameThread;
        }

        /// <summary>
        /// Main and Game become the same environment, so EnsureThread for Game or for Main both
        /// pass on that one thread.
        /// </summary>
        public static void Initialize(IThreadEnvironment singleThread)
        {
            MainThread = singleThread;
            GameThread = singleThread;
        }

        /// <summary>
        /// Inverts the condition before passing it to Assert, so false is the expected case.
        /// </summary>
        public static void IsFalse(bool condition, string message = "")
        {
            Assert(!condition, message);
        }

        public static void IsTrue(bool condition, string message = "")
        {
            Assert(condition, message);
        }

        public static void Fail(string msg)
        {
            Assert(false, msg);
        }

        private static void Assert(bool condition, string msg = null)
        {
        }

        public enum ThreadType
        {
            Main,
            Game,
            Background
        }
    }
}
