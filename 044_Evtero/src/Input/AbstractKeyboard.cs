/*
 * Base for keyboards: platform code calls DoKeyDown and DoKeyUp to raise KeyDown and KeyUp for
 * subscribers, and nothing happens when none are attached.
 */
using Evtero.Events;
using System;

namespace Evtero.Input {
    public abstract class AbstractKeyboard : Disposable, IKeyboard {
        public abstract bool HardwareKeyboardPresent { get; }

        public event Action<KeyEvent> KeyDown;

        public event Action<KeyEvent> KeyUp;

        public void DoKeyUp(KeyEvent keyEvent) => KeyUp?.Invoke(keyEvent);

        public void DoKeyDown(KeyEvent keyEvent) => KeyDown?.Invoke(keyEvent);
    }
}
