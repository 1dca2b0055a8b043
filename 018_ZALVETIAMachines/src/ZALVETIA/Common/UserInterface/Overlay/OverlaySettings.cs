using System;

namespace ZALVETIA.Common.UserInterface.Overlay
{
    /// <summary>The kind of overlay a flow asks for while it loads (Slot455's bonus game asks for the spinner).</summary>
    public class OverlaySettings
    {
        public static readonly OverlaySettings SpinnerOverlay = new OverlaySettings();
    }

    public static class LoadingOverlayControllerExtensions
    {
        /// <summary>
        /// The overlay asked for with its owner (null: none) and settings: the controller's global loading overlay, its
        /// one kind, until the handle is disposed.
        /// </summary>
        public static IDisposable ShowGlobalOverlay(this ILoadingOverlayController controller, object owner, OverlaySettings settings)
        {
            return controller.ShowGlobalOverlay();
        }
    }
}
