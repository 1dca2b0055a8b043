using System;
using System.Threading;

namespace Slots.Common.Helpers
{
    /// <summary>A token source cancelled (and disposed) where it may have been disposed already.</summary>
    public static class CancellationTokenSourceExtensions
    {
        public static void CancelSafe(this CancellationTokenSource source)
        {
            try
            {
                source.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public static void CancelAndDisposeSafe(this CancellationTokenSource source)
        {
            source.CancelSafe();
            source.Dispose();
        }
    }
}
