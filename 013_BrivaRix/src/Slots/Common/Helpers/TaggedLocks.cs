using System.Collections.Generic;

namespace Slots.Common.Helpers
{
    /// <summary>
    /// The tags of the plain locks held now, for diagnostics.
    /// </summary>
    public static class TaggedLock
    {
        public static IReadOnlyCollection<string> CurrentLocksInfo { get; } = new List<string>();
    }

    /// <summary>
    /// The tags of the semaphores held now, for diagnostics.
    /// </summary>
    public static class TaggedSemaphoreLock
    {
        public static IReadOnlyCollection<string> CurrentLocksInfo { get; } = new List<string>();
    }

    /// <summary>
    /// The tags of the cancellable locks (LockWithCancellation) held now, for diagnostics.
    /// </summary>
    public static class TaggedLockWithCancellation
    {
        public static IReadOnlyCollection<string> CurrentLocksInfo { get; } = new List<string>();
    }
}
