/*
 * Touch panel with no resources of its own to release on dispose.
 */
using Evtero.Input;

namespace Evtero.Platform.Null.Input {
    internal class NullTouchPanel : AbstractTouchPanel {
        protected override void Dispose(bool disposing) {

        }
    }
}
