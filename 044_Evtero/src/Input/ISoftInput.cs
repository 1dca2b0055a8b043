/*
 * Soft input: Show takes a receiver and initial SoftInputData, Hide takes no arguments, and five
 * events cover opening, closing, keyboard showing and hiding, and height changes.
 */
using Evtero.Events;
using System;

namespace Evtero.Input
{
    public interface ISoftInput
    {
        event Action<IEventListener> InputOpened;

        event Action InputClosed;

        event Action ShowingKeyboard;

        event Action HidingKeyboard;

        event Action<Int32> KeyboardHeightChanged;

        void Show(IEventListener receiver, SoftInputData initialData);

        void Hide();

        IEventListener Receiver { get; }

        Boolean IsOpened { get; }

        /// <summary>
        /// SetText and SetCursorPosition take the receiver as well as the value.
        /// </summary>
        void SetText(IEventListener receiver, String text);

        void SetCursorPosition(IEventListener receiver, Int32 position);

        KeyModifier ActionKeyModifier { get; set; }
    }
}
