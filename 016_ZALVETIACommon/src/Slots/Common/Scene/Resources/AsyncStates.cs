namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// How a control's scene resource is loaded: synchronously, in the background, kept resident, ...
    /// </summary>
    public enum AsyncStates
    {
        None,
        Sync,
        Async,
        Preload,
        Preferred,
        Forget,
        Resident,
        QueuedFromBackground,
        NonBlockingWaitForProgressState
    }
}
