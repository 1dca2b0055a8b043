// Stand-in for Android.Views.InputMethods.InputMethodManager on a device with no keyboard on
// screen: showing the soft input for a focused view opens that view's input connection (what an
// input method types through), restarting opens it anew, and hiding it from the view's window
// closes it.
using Android.OS;
using Android.Runtime;

namespace Android.Views.InputMethods
{
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
    }

    [Register("android/view/inputmethod/InputMethodManager", DoNotGenerateAcw = true)]
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Device = new InputMethodManager();

        View servedView;

        /// <summary>The connection of the view the input method serves, or null while it is hidden.</summary>
        internal IInputConnection Connection { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            if (!view.IsFocused)
                return false;
            servedView = view;
            Connection = view.OnCreateInputConnection(new EditorInfo());
            return Connection != null;
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            if (servedView == null || windowToken == null || servedView.WindowToken != windowToken)
                return false;
            servedView = null;
            Connection = null;
            return true;
        }

        public void RestartInput(View view)
        {
            if (view == servedView)
                Connection = view.OnCreateInputConnection(new EditorInfo());
        }

        /// <summary>Tells the input method where the selection is: this one shows no candidates to move.</summary>
        public void UpdateSelection(View view, int selStart, int selEnd, int candidatesStart, int candidatesEnd)
        {
        }
    }
}
