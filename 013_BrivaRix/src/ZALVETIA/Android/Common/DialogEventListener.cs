/*
 * Adapts one .NET Action to Android's dialog click and cancel listener interfaces. Both callbacks
 * run the same action and ignore which dialog or button raised them.
 */
using Android.Content;
using Java.Lang;
using System;

namespace ZALVETIA.Android.Common
{
    internal class DialogEventListener : Java.Lang.Object, IDialogInterfaceOnClickListener, IDialogInterfaceOnCancelListener
    {
        private readonly Action _action;

        public DialogEventListener(Action action)
        {
            _action = action;
        }

        public void OnClick(IDialogInterface dialog, int which)
        {
            _action();
        }

        public void OnCancel(IDialogInterface dialog)
        {
            _action();
        }
    }
}
