// Stands in for Android.Text.Html, ISpanned and SpannedString: HTML reduced to its plain text.
using System.Net;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
    public interface ISpanned : ICharSequence
    {
    }

    public class SpannedString : Object, ISpanned
    {
        readonly string text;

        public SpannedString(string text)
        {
            this.text = text ?? "";
        }

        public char CharAt(int index) => text[index];

        public int Length() => text.Length;

        public ICharSequence SubSequenceFormatted(int start, int end) => new SpannedString(text.Substring(start, end - start));

        public override string ToString() => text;
    }

    public static class Html
    {
        /// <summary>
        /// This stub keeps no styling spans, unlike Android. Each &lt;br&gt; or &lt;/p&gt; becomes
        /// one newline, and the result is trimmed.
        /// </summary>
        public static ISpanned FromHtml(string source)
        {
            string s = Regex.Replace(source ?? "", @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<[^>]*>", "");
            return new SpannedString(WebUtility.HtmlDecode(Regex.Replace(s, @"[ \t\r]*\n[ \t\r]*", "\n")).Trim());
        }
    }
}
