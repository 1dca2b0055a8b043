namespace Evtero.Platform.Android
{
    /// <summary>
    /// Description to create <see cref="AndroidViewAwaiter"/>.
    /// </summary>
    public struct AndroidViewAwaiterDescription
    {
        /// <summary>
        /// The Android view this instance will interface with.
        /// </summary>
        public AndroidView View;
        /// <summary>
        /// Ignore the handler interface in asynchronous method execution.
        /// </summary>
        /// <remarks>
        /// Even when this is true, async callbacks may still go back through the main thread.
        /// </remarks>
        public bool ForceAsync;
    }
}
