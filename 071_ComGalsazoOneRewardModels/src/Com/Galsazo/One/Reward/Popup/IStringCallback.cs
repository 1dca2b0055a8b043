/*
 * Binds a Java callback interface with one method that takes a string; when Java calls pass on an
 * implementation, the registered handler on the named invoker routes it to Pass.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Com.Galsazo.One.Reward.Popup;

namespace Com.Galsazo.One.Reward.Popup
{
    [Register("com/galsazo/one/reward/popup/StringCallback", "", "Com.Galsazo.One.Reward.Popup.IStringCallbackInvoker")]
    public partial interface IStringCallback : IJavaObject, IDisposable, IJavaPeerable
    {
        [Register("pass", "(Ljava/lang/String;)V", "GetPass_Ljava_lang_String_Handler:Com.Galsazo.One.Reward.Popup.IStringCallbackInvoker, OneReward.Android.Bindings")]
        void Pass(string p0);
    }
}
