/*
 * Soft input that only echoes Show and Hide through InputOpened and InputClosed. It keeps no
 * receiver, so Receiver is null and IsOpened is false even right after Show. Text and cursor
 * updates are ignored, and the keyboard show, hide and height events are never raised.
 */
using Evtero.Events;
using Evtero.Input;
using System;

namespace Evtero.Platform.Null.Input {
    public class NullSoftInput : ISoftInput {
        public event Action<IEventListener> InputOpened;

        public event Action InputClosed;

        public event Action ShowingKeyboard;

        public event Action HidingKeyboard;

        public event Action<int> KeyboardHeightChanged;

        public void Show(IEventListener receiver, SoftInputData initialData) {
            InputOpened?.Invoke(receiver);
        }

        public void Hide() {
            InputClosed?.Invoke();
        }

        public void SetText(IEventListener receiver, string text) {
        }

        public void SetCursorPosition(IEventListener receiver, int position) {
        }

        public KeyModifier ActionKeyModifier { get; set; }

        public IEventListener Receiver => null;

        public bool IsOpened => false;
    }
}
