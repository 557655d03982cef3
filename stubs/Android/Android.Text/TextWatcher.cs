// Stands in for Android.Text.ITextWatcher and the TextView text-change event arguments.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    public interface ITextWatcher
    {
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
        void AfterTextChanged(IEditable s);
    }

    /// <summary>
    /// This stub declares none of the editing methods, such as Append, Insert, Replace or Clear,
    /// that Android's IEditable has.
    /// </summary>
    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    internal class Editable : SpannedString, IEditable
    {
        public Editable(string text) : base(text) { }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }
}
