/*
 * Immutable event carrying a key code, the active modifier keys and the key state, each set once
 * by the constructor.
 */
using Evtero.Input;

namespace Evtero.Events
{
    public class KeyEvent : Event
    {
        public readonly Keys KeyCode;
        public readonly KeyModifier KeyModifier;

        public readonly KeyState State;

        public KeyEvent(Keys code, KeyModifier keyModifier, KeyState st)
        {
            KeyCode = code;
            KeyModifier = keyModifier;
            State = st;
        }
    }
}
