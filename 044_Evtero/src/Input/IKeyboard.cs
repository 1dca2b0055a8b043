/*
 * KeyDown and KeyUp events, DoKeyDown and DoKeyUp taking a KeyEvent, and a hardware-keyboard flag.
 */
using Evtero.Events;
using System;

namespace Evtero.Input
{
    public interface IKeyboard
    {
        event Action<KeyEvent> KeyDown;
        
        event Action<KeyEvent> KeyUp;

        Boolean HardwareKeyboardPresent { get; }

        void DoKeyUp(KeyEvent keyEvent);

        void DoKeyDown(KeyEvent keyEvent);
    }
}
