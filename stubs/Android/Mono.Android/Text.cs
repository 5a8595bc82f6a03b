// Stand-in for Mono.Android's Android.Text: Html.FromHtml gives the plain text (tags dropped, <br>, <p> and <div> as
// line breaks, entities decoded), the text-changed event arguments and the input types.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
    public interface ISpanned : ICharSequence
    {
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source)
        {
            var s = Regex.Replace(source ?? "", @"\s+", " ");
            s = Regex.Replace(s, @"\s*(<br\s*/?>|</?(p|div)\b[^>]*>)\s*", "\n", RegexOptions.IgnoreCase);
            return new Spanned(WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", "")).Trim());
        }

        class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string _text;
            public Spanned(string text) { _text = text; }
            public override string ToString() => _text;
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text) { Text = text; }
        public IEnumerable<char> Text { get; }
    }
}
