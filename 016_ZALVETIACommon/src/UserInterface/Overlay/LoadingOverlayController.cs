/*
 * Counts open requests for a full-screen fading overlay. The first ShowGlobalOverlay call builds
 * the overlay and queues it onto the component manager in forced mode, and each call returns a
 * handle. Disposing the handle that brings the count back to zero queues the overlay's removal.
 * The count and the overlay field change only under one lock, while the add and remove themselves
 * run later on the game thread through MarshalAsync.
 */
using System;
using Evtero;
using Evtero.Ext.Scene;
using Slots.Common.Scene.Components;

namespace ZALVETIA.Common.UserInterface.Overlay
{
    /// <summary>
    /// The global loading overlay: a dimmed layer over the whole screen, shown in the forced mode
    /// (over everything, taking the touches) from the first open handle until the last one is
    /// disposed.
    /// </summary>
    public class LoadingOverlayController : ILoadingOverlayController
    {
        private const float Fade = 0.5f;

        private readonly Game _game;
        private readonly IComponentManager _componentManager;
        private readonly object _lock = new object();
        private FadeWidgetNode _overlay;
        private int _handles;

        public LoadingOverlayController(Game game, IComponentManager componentManager)
        {
            _game = game;
            _componentManager = componentManager;
        }

        public IDisposable ShowGlobalOverlay()
        {
            lock (_lock)
            {
                // Post-increment: only the call that finds the count at zero builds an overlay;
                // any later call only raises the count.
                if (_handles++ == 0)
                {
                    var overlay = _overlay = new FadeWidgetNode(_game, Fade);
                    _game.Platform.GameThreadEnvironment.MarshalAsync(() => _componentManager.Add(overlay, new ComponentOption { Mode = Mode.Forced }));
                }
            }
            return new Handle(this);
        }

        private void Release()
        {
            lock (_lock)
            {
                if (--_handles == 0)
                {
                    // The overlay is copied to a local so the queued removal still targets this
                    // overlay after the field is cleared or replaced by a later show.
                    var overlay = _overlay;
                    _overlay = null;
                    _game.Platform.GameThreadEnvironment.MarshalAsync(() => _componentManager.Remove(overlay));
                }
            }
        }

        private sealed class Handle : IDisposable
        {
            private LoadingOverlayController _owner;

            public Handle(LoadingOverlayController owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                // Clearing the owner turns a second Dispose of the same handle into a no-op, so
                // one handle lowers the count at most once.
                _owner?.Release();
                _owner = null;
            }
        }
    }
}
