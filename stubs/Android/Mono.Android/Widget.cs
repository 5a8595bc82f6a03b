// Stand-in for Mono.Android's Android.Widget: text, buttons, images and layouts keep their state and print it on the
// device's screen; a shown Toast becomes a device note.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
    public class TextView : View
    {
        string _text = "";

        public TextView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        // Every assignment raises TextChanged with the new text, as Android's text watchers see it.
        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text));
            }
        }

        public ICharSequence TextFormatted
        {
            get => new Java.Lang.String(_text);
            set => Text = value?.ToString();
        }

        public string Hint { get; set; }
        /// <summary>
        /// Starts as Done here; Android's default is no action (IME_NULL).
        /// </summary>
        public ImeAction ImeOptions { get; set; } = ImeAction.Done;

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// The drawables are ignored here, where Android shows them around the text.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) { }

        // The keyboard's action key in this field.
        internal void PerformEditorAction() => EditorAction?.Invoke(this, new EditorActionEventArgs(false, ImeOptions));

        internal override string Details
        {
            get
            {
                var s = (_text != "" || this is EditText ? Quote(_text) : "") + (string.IsNullOrEmpty(Hint) ? "" : " hint" + Quote(Hint));
                return s == "" ? null : s;
            }
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId)
            {
                Handled = handled;
                ActionId = actionId;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
        /// <summary>
        /// Does nothing here; Android moves the cursor to that index.
        /// </summary>
        public void SetSelection(int index) { }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        /// <summary>
        /// Ignores the resource here, where Android shows that image.
        /// </summary>
        public void SetImageResource(int resId) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public enum ToastLength
    {
        Short = 0
    }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;

        Toast(string text) { _text = text; }

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));

        public void Show() => StandIn.Device.Note("toast: " + _text);
    }
}
