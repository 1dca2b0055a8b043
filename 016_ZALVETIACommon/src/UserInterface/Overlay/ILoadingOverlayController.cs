using System;

namespace ZALVETIA.Common.UserInterface.Overlay
{
    /// <summary>
    /// Shows the loading overlay over the whole screen until the returned handle is disposed.
    /// </summary>
    public interface ILoadingOverlayController
    {
        IDisposable ShowGlobalOverlay();
    }
}
