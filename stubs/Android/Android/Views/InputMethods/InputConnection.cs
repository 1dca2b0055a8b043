// Stand-in for Android.Views.InputMethods: the editor info a view fills for the input method, and
// the connection the input method types through. BaseInputConnection does the base work on the
// connection's editable (commit and delete around the cursor) and hands key events to its view.
using System;
using Android.Runtime;
using Android.Text;

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ImeFlags
    {
        NoExtractUi = 268435456,
    }

    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }

    [Flags]
    public enum GetTextFlags
    {
        WithStyles = 1,
    }

    [Flags]
    public enum ExtractedTextFlags
    {
        SingleLine = 1,
        Selecting = 2,
    }

    [Register("android/view/inputmethod/EditorInfo", DoNotGenerateAcw = true)]
    public class EditorInfo : Java.Lang.Object
    {
        public ImeFlags ImeOptions { get; set; }
        public InputTypes InputType { get; set; }
        public int InitialSelStart { get; set; }
        public int InitialSelEnd { get; set; }
    }

    [Register("android/view/inputmethod/ExtractedTextRequest", DoNotGenerateAcw = true)]
    public class ExtractedTextRequest : Java.Lang.Object
    {
    }

    [Register("android/view/inputmethod/ExtractedText", DoNotGenerateAcw = true)]
    public class ExtractedText : Java.Lang.Object
    {
        public Java.Lang.ICharSequence Text { get; set; }
        public ExtractedTextFlags Flags { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionEnd { get; set; }
        public int StartOffset { get; set; }
    }

    [Register("android/view/inputmethod/InputConnection", DoNotGenerateAcw = true)]
    public interface IInputConnection : IJavaObject
    {
        bool BeginBatchEdit();
        bool EndBatchEdit();
        bool CommitText(string text, int newCursorPosition);
        bool DeleteSurroundingText(int beforeLength, int afterLength);
        bool SendKeyEvent(KeyEvent e);
        ExtractedText GetExtractedText(ExtractedTextRequest request, [GeneratedEnum] GetTextFlags flags);
    }

    [Register("android/view/inputmethod/BaseInputConnection", DoNotGenerateAcw = true)]
    public class BaseInputConnection : Java.Lang.Object, IInputConnection
    {
        readonly View targetView;

        public BaseInputConnection(View targetView, bool fullEditor) { this.targetView = targetView; }

        public virtual IEditable Editable => null;

        public virtual bool BeginBatchEdit() => false;
        public virtual bool EndBatchEdit() => false;

        /// <summary>Puts the text in place of the selection and moves the cursor: after the new text
        /// for a position above 0, else that many characters before its start.</summary>
        public virtual bool CommitText(string text, int newCursorPosition)
        {
            var content = Editable;
            if (content == null)
                return false;
            BeginBatchEdit();
            int a = Selection.GetSelectionStart(content), b = Selection.GetSelectionEnd(content);
            int start = Math.Max(0, Math.Min(a, b)), end = Math.Max(0, Math.Max(a, b));
            content.Replace(start, end, text);
            var cursor = newCursorPosition > 0 ? start + text.Length + newCursorPosition - 1 : start + newCursorPosition;
            Selection.SetSelection(content, Math.Max(0, Math.Min(cursor, content.Length())));
            EndBatchEdit();
            return true;
        }

        /// <summary>Deletes up to beforeLength characters before the selection and afterLength after it.</summary>
        public virtual bool DeleteSurroundingText(int beforeLength, int afterLength)
        {
            var content = Editable;
            if (content == null)
                return false;
            BeginBatchEdit();
            int a = Selection.GetSelectionStart(content), b = Selection.GetSelectionEnd(content);
            int start = Math.Max(0, Math.Min(a, b)), end = Math.Max(0, Math.Max(a, b));
            content.Delete(end, Math.Min(content.Length(), end + afterLength));
            content.Delete(Math.Max(0, start - beforeLength), start);
            EndBatchEdit();
            return true;
        }

        /// <summary>Hands the key event to the target view, as the host's view root does.</summary>
        public virtual bool SendKeyEvent(KeyEvent e)
        {
            targetView?.DispatchKeyEvent(e);
            return false;
        }

        public virtual ExtractedText GetExtractedText(ExtractedTextRequest request, [GeneratedEnum] GetTextFlags flags) => null;
    }
}
