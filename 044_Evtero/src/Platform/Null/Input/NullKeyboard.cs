/*
 * Keyboard reporting no hardware keyboard, with nothing to release on dispose.
 */
using Evtero.Input;

namespace Evtero.Platform.Null.Input {
    internal class NullKeyboard : AbstractKeyboard {
        protected override void Dispose(bool disposing) {

        }

        public override bool HardwareKeyboardPresent => false;
    }
}
