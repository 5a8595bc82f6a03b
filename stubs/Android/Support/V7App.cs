// Stand-in for Xamarin.Android.Support.v7.AppCompat's Android.Support.V7.App: AppCompatActivity with its action bar, and
// AlertDialog whose buttons are real Button views, kept on the device's screen while shown.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        internal bool HomeAsUp;
        public string Title { get; set; }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }
        /// <summary>
        /// The toolbar argument is ignored, and a new bar replaces any earlier one, so a title set
        /// through it never reaches the Toolbar view. In AppCompat the action bar drives the given
        /// toolbar.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
        internal override bool HomeAsUp => SupportActionBar?.HomeAsUp == true;
        internal override string BarTitle => SupportActionBar == null ? "" : " \"" + SupportActionBar.Title + "\"" + (SupportActionBar.HomeAsUp ? " (up)" : "");
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        string _title;
        string _message;
        View _view;
        string[] _items;
        int _checked;
        EventHandler<DialogClickEventArgs> _itemHandler;
        readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> _buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>(Comparer<int>.Create((a, b) => b - a));
        readonly Dictionary<int, Button> _buttonViews = new Dictionary<int, Button>();

        AlertDialog(Context context) : base(context) { }

        public Button GetButton(int whichButton) => _buttonViews.TryGetValue(whichButton, out var b) ? b : null;

        public override void Show()
        {
            foreach (var b in _buttons)
                if (!_buttonViews.ContainsKey(b.Key))
                    _buttonViews[b.Key] = new Button(Context) { Text = b.Value.Text };
            base.Show();
        }

        internal override View Content => _view;

        // "dialog N" taps an item; "dialog positive|negative|neutral" taps a button: a Click the app subscribed runs
        // instead of the default, which calls the builder's handler and dismisses.
        internal override Action Choose(string what)
        {
            if (int.TryParse(what, out var n))
            {
                if (_items == null || n < 0 || n >= _items.Length)
                    throw new ArgumentException("no item " + n);
                return () =>
                {
                    _checked = n;
                    _itemHandler?.Invoke(this, new DialogClickEventArgs(n));
                };
            }
            var which = what == "positive" ? (int)DialogButtonType.Positive : what == "negative" ? (int)DialogButtonType.Negative : what == "neutral" ? (int)DialogButtonType.Neutral : 0;
            if (!_buttonViews.TryGetValue(which, out var button))
                throw new ArgumentException("no " + what + " button");
            return () =>
            {
                if (!button.PerformClick())
                {
                    _buttons[which].Handler?.Invoke(this, new DialogClickEventArgs(which));
                    Dismiss();
                }
            };
        }

        internal override void Describe(StringBuilder sb)
        {
            sb.AppendLine("dialog:" + (_title == null ? "" : " \"" + _title + "\""));
            if (_message != null)
                sb.AppendLine("  message: " + _message);
            for (var i = 0; _items != null && i < _items.Length; i++)
                sb.AppendLine("  item " + i + ": " + _items[i] + (i == _checked ? " (checked)" : ""));
            _view?.Describe(sb, 1);
            foreach (var b in _buttonViews)
                sb.AppendLine("  " + (b.Key == -1 ? "positive" : b.Key == -2 ? "negative" : "neutral") + ": " + b.Value.Text + (b.Value.Enabled ? "" : " (disabled)"));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context) { _dialog = new AlertDialog(context); }
            /// <summary>
            /// The theme is ignored, whereas AppCompat styles the dialog with it.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }

            Context Context => _dialog.Context;

            Builder Set(Action<AlertDialog> set)
            {
                set(_dialog);
                return this;
            }

            public Builder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));
            public Builder SetTitle(string title) => Set(d => d._title = title);
            public Builder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));
            public Builder SetMessage(string message) => Set(d => d._message = message);
            /// <summary>
            /// The icon attribute is ignored, so no icon is shown or described.
            /// </summary>
            public Builder SetIconAttribute(int attrId) => this;
            public Builder SetView(View view) => Set(d => d._view = view);

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) =>
                Set(d => { d._items = items; d._checked = checkedItem; d._itemHandler = handler; });

            Builder Button(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) => Set(d => d._buttons[(int)which] = (text, handler));
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, Context.GetString(textId), handler);
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text, handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, Context.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, text, handler);
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, Context.GetString(textId), handler);

            /// <summary>
            /// Returns the one dialog this builder fills, so every Create gives the same instance
            /// and later setter calls change it. AppCompat builds a new dialog on each call.
            /// </summary>
            public AlertDialog Create() => _dialog;

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }
}
