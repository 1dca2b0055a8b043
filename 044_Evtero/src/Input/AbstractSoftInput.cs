/*
 * Tracks the one listener that currently owns the soft input and routes everything through it.
 * Show switches ownership and first sends a Cancel event to the previous owner. Hide cancels the
 * owner and clears it, and SetText and SetCursorPosition reach the platform hooks only for the
 * current owner. Subclasses implement the *Impl hooks and call the protected Do* helpers: text,
 * cursor and state events go to the current receiver, while keyboard show, hide and height changes
 * go to event subscribers.
 */
using System;
using Evtero.Events;

namespace Evtero.Input {
    public abstract class AbstractSoftInput : Disposable, ISoftInput {
        /// <summary>
        /// Current owner; null while closed, which is what IsOpened reports.
        /// </summary>
        private IEventListener _receiver;

        protected abstract void ShowImpl(SoftInputData data, bool receiverChange);

        protected abstract void HideImpl();

        protected abstract void SetTextImpl(String text);

        protected abstract void SetCursorPosImpl(int position);

        public event Action<IEventListener> InputOpened;

        public event Action InputClosed;

        public event Action ShowingKeyboard;

        public event Action HidingKeyboard;

        public event Action<int> KeyboardHeightChanged;

        public void Show(Evtero.Events.IEventListener receiver, SoftInputData inputData) {
            var receiverChange = false;
            // Reference comparison, so showing again for the same listener keeps it and passes
            // receiverChange as false to ShowImpl; InputOpened is raised either way.
            if (this._receiver != receiver) {
                if (this._receiver != null) {
                    this.DoCancelEvent();
                }
                this._receiver = receiver;
                receiverChange = true;
            }
            this.ShowImpl(inputData, receiverChange);
            this.InputOpened?.Invoke(this._receiver);
        }

        public void Hide() {
            if (this._receiver is object) {
                // Cancel is sent before clearing because DoCancelEvent targets the stored
                // receiver; HideImpl and InputClosed still run when nothing was open.
                this.DoCancelEvent();
                this._receiver = null;
            }
            this.HideImpl();
            this.InputClosed?.Invoke();
        }

        public void SetText(IEventListener receiver, string text) {
            // Calls from any listener other than the owner are dropped; with no owner, only a null
            // receiver gets through.
            if (this._receiver != receiver) {
                return;
            }
            this.SetTextImpl(text);
        }

        public void SetCursorPosition(IEventListener receiver, int position) {
            if (this._receiver != receiver) {
                return;
            }
            this.SetCursorPosImpl(position);
        }

        public KeyModifier ActionKeyModifier { get; set; }

        protected void DoShowEvent() => this.ShowingKeyboard?.Invoke();

        protected void DoHideEvent() => this.HidingKeyboard?.Invoke();

        protected void DoKeyboardHeightChanged(int height) => this.KeyboardHeightChanged?.Invoke(height);       

        protected void DoTextEvent(TextEvent textEvent) => this._receiver?.SendEvent(textEvent);        

        protected void DoCursorEvent(int position) => this._receiver?.SendEvent(new CursorEvent(position));       

        protected void DoDoneEvent() => this._receiver?.SendEvent(new SoftInputEvent(SoftInputState.Done));        

        protected void DoCancelEvent() => this._receiver?.SendEvent(new SoftInputEvent(SoftInputState.Cancel));        

        protected void DoNextLineEvent() => this._receiver?.SendEvent(new SoftInputEvent(SoftInputState.NextLine));       

        protected void DoPreviousLineEvent() => this._receiver?.SendEvent(new SoftInputEvent(SoftInputState.PreviousLine));

        public bool IsOpened => this._receiver != null;

        public IEventListener Receiver => this._receiver;
    }
}
