// Stand-in for Android.App's Dialog and AlertDialog, the base of the SDK dialogs' bindings: a
// dialog shown on an activity stays on the stand-in screen (Dialog.Showing, as a device's screen
// shows it) until it is dismissed; its buttons are views that a tap (PerformClick) presses, which
// tells the button's listener and dismisses the dialog; cancelling a cancelable dialog (Back, a tap
// outside) tells its cancel listener.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Widget;

namespace Android.App
{
    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    [Register("android/app/Dialog", DoNotGenerateAcw = true)]
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        static readonly List<Dialog> showing = new List<Dialog>();
        IDialogInterfaceOnCancelListener cancelListener;

        protected Dialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Dialog(Context context) { Context = context; }

        /// <summary>The dialogs on the stand-in screen, the top one last.</summary>
        public static IReadOnlyList<Dialog> Showing
        {
            get { lock (showing) return showing.ToArray(); }
        }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;

        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;

        /// <summary>Shows the dialog over its activity; a dialog needs an activity's window.</summary>
        public virtual void Show()
        {
            if (!(Context is Activity activity) || activity.IsFinishing)
                throw new Java.Lang.RuntimeException("Unable to add window -- token null is not valid; is your activity running?");
            lock (showing) {
                if (!IsShowing)
                    showing.Add(this);
            }
            IsShowing = true;
        }

        public void Dismiss()
        {
            lock (showing)
                showing.Remove(this);
            IsShowing = false;
        }

        public void Cancel()
        {
            // A dialog that is not cancelable ignores Cancel here, unlike Android: there the flag
            // blocks only Back and a tap outside, and calling Cancel still dismisses the dialog
            // and tells its cancel listener.
            if (!Cancelable)
                return;
            Dismiss();
            cancelListener?.OnCancel(this);
        }
    }

    [Register("android/app/AlertDialog", DoNotGenerateAcw = true)]
    public class AlertDialog : Dialog
    {
        readonly Dictionary<DialogButtonType, Button> buttons = new Dictionary<DialogButtonType, Button>();

        AlertDialog(Context context) : base(context) { }

        public string Title { get; private set; }
        public string Message { get; private set; }

        public Button GetButton(int whichButton) => buttons.TryGetValue((DialogButtonType)whichButton, out var button) ? button : null;

        void AddButton(DialogButtonType which, string text, IDialogInterfaceOnClickListener listener)
        {
            var button = new Button(Context) { Text = text };
            button.Click += (sender, e) => {
                listener?.OnClick(this, (int)which);
                Dismiss();
            };
            buttons[which] = button;
        }

        [Register("android/app/AlertDialog$Builder", DoNotGenerateAcw = true)]
        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) { dialog.AddButton(DialogButtonType.Positive, text, listener); return this; }
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) { dialog.AddButton(DialogButtonType.Negative, text, listener); return this; }
            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { dialog.SetOnCancelListener(listener); return this; }
            /// <summary>
            /// Create and Show give back the one dialog made with the builder, unlike Android,
            /// where each call to Create makes a new AlertDialog.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace Android.Widget
{
    [Register("android/widget/Button", DoNotGenerateAcw = true)]
    public class Button : Android.Views.View
    {
        public Button(Context context) : base(context) { }
        public string Text { get; set; }
    }
}
