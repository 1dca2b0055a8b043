// Stand-in for Android.Text's editable text: SpannableStringBuilder keeps its characters and the
// spans set on it, moves the spans as text is replaced (by each span's point/mark flags, as the
// host does) and tells the text and span watchers set on it; Selection keeps the cursor as two
// spans. Java.Lang.ICharSequence is the read side of such text.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/CharSequence", DoNotGenerateAcw = true)]
    public interface ICharSequence : IJavaObject
    {
        char CharAt(int index);
        int Length();
        string ToString();
    }
}

namespace Android.Text
{
    [Flags]
    public enum SpanTypes
    {
        MarkMark = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
        PointPoint = 34,
        ExclusiveInclusive = 34,
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        TextVariationEmailAddress = 32,
        TextVariationPassword = 128,
        TextFlagMultiLine = 131072,
    }

    [Register("android/text/NoCopySpan", DoNotGenerateAcw = true)]
    public interface INoCopySpan : IJavaObject
    {
    }

    [Register("android/text/Spannable", DoNotGenerateAcw = true)]
    public interface ISpannable : Java.Lang.ICharSequence
    {
        void SetSpan(Java.Lang.Object what, int start, int end, [GeneratedEnum] SpanTypes flags);
        void RemoveSpan(Java.Lang.Object what);
        int GetSpanStart(Java.Lang.Object tag);
        int GetSpanEnd(Java.Lang.Object tag);
    }

    [Register("android/text/Editable", DoNotGenerateAcw = true)]
    public interface IEditable : ISpannable
    {
        IEditable Replace(int st, int en, string text);
        IEditable Insert(int where, string text);
        IEditable Delete(int st, int en);
    }

    [Register("android/text/TextWatcher", DoNotGenerateAcw = true)]
    public interface ITextWatcher : INoCopySpan
    {
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
        void AfterTextChanged(IEditable s);
    }

    [Register("android/text/SpanWatcher", DoNotGenerateAcw = true)]
    public interface ISpanWatcher : INoCopySpan
    {
        void OnSpanAdded(ISpannable text, Java.Lang.Object what, int start, int end);
        void OnSpanChanged(ISpannable text, Java.Lang.Object what, int ostart, int oend, int nstart, int nend);
        void OnSpanRemoved(ISpannable text, Java.Lang.Object what, int start, int end);
    }

    [Register("android/text/SpannableStringBuilder", DoNotGenerateAcw = true)]
    public class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        sealed class Span
        {
            public Java.Lang.Object What;
            public int Start, End;
            public SpanTypes Flags;
        }

        const int Point = 2;
        readonly StringBuilder text;
        readonly List<Span> spans = new List<Span>();

        public SpannableStringBuilder() : this("") { }
        /// <summary>
        /// Null gives empty text here, where Android's constructor fails on null.
        /// </summary>
        public SpannableStringBuilder(string text) { this.text = new StringBuilder(text ?? ""); }

        public char CharAt(int index) => text[index];
        public int Length() => text.Length;
        public override string ToString() => text.ToString();

        public int GetSpanStart(Java.Lang.Object tag) => Find(tag)?.Start ?? -1;
        public int GetSpanEnd(Java.Lang.Object tag) => Find(tag)?.End ?? -1;

        /// <summary>
        /// A zero-length span with exclusive-exclusive flags is kept here; Android's builder logs
        /// an error and drops it.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, [GeneratedEnum] SpanTypes flags)
        {
            if (start < 0 || end > text.Length || start > end)
                throw new Java.Lang.IndexOutOfBoundsException("setSpan (" + start + " ... " + end + ") ends beyond length " + text.Length);
            var span = Find(what);
            if (span == null) {
                spans.Add(new Span { What = what, Start = start, End = end, Flags = flags });
                foreach (var watcher in Watchers<ISpanWatcher>())
                    watcher.OnSpanAdded(this, what, start, end);
                return;
            }
            int ostart = span.Start, oend = span.End;
            span.Start = start;
            span.End = end;
            span.Flags = flags;
            if (ostart != start || oend != end)
                foreach (var watcher in Watchers<ISpanWatcher>())
                    watcher.OnSpanChanged(this, what, ostart, oend, start, end);
        }

        public void RemoveSpan(Java.Lang.Object what)
        {
            var span = Find(what);
            if (span == null)
                return;
            spans.Remove(span);
            foreach (var watcher in Watchers<ISpanWatcher>())
                watcher.OnSpanRemoved(this, what, span.Start, span.End);
        }

        public IEditable Insert(int where, string text) => Replace(where, where, text);
        public IEditable Delete(int st, int en) => Replace(st, en, "");

        /// <summary>Replaces st..en with the text: the text watchers hear of it before, during and
        /// after; each span end moves with the text, a point end at the edit going after the new text.</summary>
        public IEditable Replace(int st, int en, string text)
        {
            // Null counts as empty text here, where Android's builder fails on it.
            text ??= "";
            if (st < 0 || en > this.text.Length || st > en)
                throw new Java.Lang.IndexOutOfBoundsException("replace (" + st + " ... " + en + ") ends beyond length " + this.text.Length);
            var textWatchers = Watchers<ITextWatcher>();
            foreach (var watcher in textWatchers)
                watcher.BeforeTextChanged(this, st, en - st, text.Length);

            this.text.Remove(st, en - st).Insert(st, text);
            var moved = new List<(Span span, int ostart, int oend)>();
            foreach (var span in spans) {
                int ostart = span.Start, oend = span.End;
                span.Start = Move(ostart, st, en, text.Length, ((int)span.Flags >> 4 & 3) == Point);
                span.End = Move(oend, st, en, text.Length, ((int)span.Flags & 3) == Point);
                if (span.Start != ostart || span.End != oend)
                    moved.Add((span, ostart, oend));
            }

            foreach (var watcher in textWatchers)
                watcher.OnTextChanged(this, st, en - st, text.Length);
            foreach (var (span, ostart, oend) in moved)
                foreach (var watcher in Watchers<ISpanWatcher>())
                    watcher.OnSpanChanged(this, span.What, ostart, oend, span.Start, span.End);
            foreach (var watcher in textWatchers)
                watcher.AfterTextChanged(this);
            return this;
        }

        static int Move(int position, int st, int en, int newLength, bool point)
        {
            if (position > en || position == en && st < en)
                return position - (en - st) + newLength;
            if (position == st)
                return point && st == en ? st + newLength : st;
            return position > st ? st + newLength : position;
        }

        Span Find(Java.Lang.Object what)
        {
            foreach (var span in spans)
                if (ReferenceEquals(span.What, what))
                    return span;
            return null;
        }

        List<T> Watchers<T>() where T : class
        {
            var found = new List<T>();
            foreach (var span in spans)
                if (span.What is T watcher)
                    found.Add(watcher);
            return found;
        }
    }

    /// <summary>The cursor and selection of a text, kept as the START and END spans.</summary>
    [Register("android/text/Selection", DoNotGenerateAcw = true)]
    public static class Selection
    {
        sealed class Marker : Java.Lang.Object, INoCopySpan
        {
            readonly string name;
            public Marker(string name) { this.name = name; }
            public override string ToString() => "android.text.Selection$" + name;
        }

        static readonly Java.Lang.Object SelectionStart = new Marker("START");
        static readonly Java.Lang.Object SelectionEnd = new Marker("END");

        public static int GetSelectionStart(Java.Lang.ICharSequence text) => (text as ISpannable)?.GetSpanStart(SelectionStart) ?? -1;
        public static int GetSelectionEnd(Java.Lang.ICharSequence text) => (text as ISpannable)?.GetSpanStart(SelectionEnd) ?? -1;

        public static void SetSelection(ISpannable text, int index) => SetSelection(text, index, index);

        public static void SetSelection(ISpannable text, int start, int stop)
        {
            text.SetSpan(SelectionStart, start, start, SpanTypes.PointPoint);
            text.SetSpan(SelectionEnd, stop, stop, SpanTypes.PointPoint);
        }
    }
}
