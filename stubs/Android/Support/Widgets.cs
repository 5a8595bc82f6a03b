// Stand-in for Xamarin.Android.Support.Design's Android.Support.Design.Widget (Snackbar as a device note,
// TextInputLayout) and Xamarin.Android.Support.v4's Android.Support.V4.Widget and Android.Support.V4.View (ViewPager).
using System;
using System.Text;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace Android.Support.Design.Widget
{
    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthLong = 0;

        readonly string _text;

        Snackbar(string text) { _text = text; }

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);
        public static Snackbar Make(View view, int resId, int duration) => new Snackbar(view.Context.GetString(resId));

        public void Show() => StandIn.Device.Note("snackbar: " + _text);
    }

    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public string Error { get; set; }

        internal override string Details => Error == null ? null : " error" + Quote(Error);
    }
}

namespace Android.Support.V4.Widget
{
    public class NestedScrollView
    {
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public virtual ICharSequence GetPageTitleFormatted(int position) => null;

        // The view of the page at position, shown in container (FragmentPagerAdapter gives its fragment's view).
        internal virtual Android.Views.View PageView(ViewGroup container, int position) => null;
    }

    // Prints a line "page N: title" per page and, under the current page, its view; the app never turns the page,
    // so the first one is current.
    public class ViewPager : ViewGroup
    {
        const int Current = 0;
        PagerAdapter _adapter;

        public ViewPager(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                ShowPage();
            }
        }

        void ShowPage()
        {
            RemoveAllViews();
            if (_adapter == null || Current >= _adapter.Count)
                return;
            var view = _adapter.PageView(this, Current);
            if (view != null && view.Parent == null)
                AddView(view);
        }

        internal override void Describe(StringBuilder sb, int depth)
        {
            if (Visibility != ViewStates.Visible)
                return;
            if (Line(sb, depth))
                depth++;
            for (var i = 0; _adapter != null && i < _adapter.Count; i++)
            {
                sb.Append(' ', depth * 2).AppendLine("page " + i + ": " + _adapter.GetPageTitleFormatted(i) + (i == Current ? " (current)" : ""));
                if (i == Current)
                    for (var c = 0; c < ChildCount; c++)
                        GetChildAt(c).Describe(sb, depth + 1);
            }
        }
    }
}
