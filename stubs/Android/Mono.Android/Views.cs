// Stand-in for Mono.Android's Android.Views (View, ViewGroup, LayoutInflater reading the app's layout XML, menus, Window)
// and Android.Views.InputMethods: views keep state and print themselves on the device's screen; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using StandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context, IAttributeSet attrs = null) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// Bottom here is just the measured height, so it matches the bottom edge only for a view
        /// at the top of its parent. Android gives the bottom edge in the parent's coordinates,
        /// which is top plus height.
        /// </summary>
        public int Bottom => Height;
        /// <summary>
        /// Always null here, even for an attached view; Android gives the token of the window the
        /// view is in.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;

        public event EventHandler Click;

        public virtual bool PerformClick()
        {
            if (Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public View FindViewById(int id) => Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>
        /// Ignores the resource here, where Android sets it as the view's background.
        /// </summary>
        public void SetBackgroundResource(int resid) { }
        public void Invalidate() { }
        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            Width = measuredWidth;
            Height = measuredHeight;
        }

        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;
        }

        // ---- the device's screen ----
        // The text and state printed after the type name, or null.
        internal virtual string Details => null;

        internal virtual void Describe(StringBuilder sb, int depth)
        {
            if (Visibility == ViewStates.Visible)
                Line(sb, depth);
        }

        // One line "id Type state"; a view with neither id nor state prints nothing and returns false.
        internal bool Line(StringBuilder sb, int depth)
        {
            var name = Id > 0 ? ResourceTable.NameOf(Id) : null;
            var state = Details;
            if (name == null && state == null)
                return false;
            sb.Append(' ', depth * 2).Append(name == null ? "" : name + " ").Append(GetType().Name).Append(state).AppendLine(Enabled ? "" : " (disabled)");
            return true;
        }

        internal static string Quote(string s) => " \"" + s.Replace("\n", "\\n") + "\"";
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        /// <summary>
        /// A view that already has a parent is refused with a plain Java.Lang.RuntimeException
        /// here. Android throws IllegalStateException, its subclass, so a catch for that type
        /// misses this one.
        /// </summary>
        public void AddView(View child)
        {
            if (child.Parent != null)
                throw new Java.Lang.RuntimeException("The specified child already has a parent.");
            child.Parent = this;
            _children.Add(child);
        }

        public void RemoveView(View view)
        {
            if (_children.Remove(view))
                view.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var c in _children)
                c.Parent = null;
            _children.Clear();
        }

        internal override View Find(int id) => base.Find(id) ?? _children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        internal override void Describe(StringBuilder sb, int depth)
        {
            if (Visibility != ViewStates.Visible)
                return;
            if (Line(sb, depth))
                depth++;
            foreach (var c in _children.ToList())
                c.Describe(sb, depth);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        static readonly Dictionary<string, XElement> _files = new Dictionary<string, XElement>();

        LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        // The new view, attached to root if asked.
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            // A layout id with no file throws a RuntimeException here, where Android throws
            // Resources.NotFoundException.
            var e = Xml(resource) ?? throw new Java.Lang.RuntimeException("no layout " + resource);
            var view = Create(e);
            if (!attachToRoot || root == null)
                return view;
            root.AddView(view);
            return root;
        }

        // The root element of a resource's XML file, read once; null if it has none.
        internal static XElement Xml(int id)
        {
            var file = ResourceTable.FileOf(id);
            if (file == null)
                return null;
            lock (_files)
            {
                if (!_files.TryGetValue(file, out var e))
                    _files[file] = e = XDocument.Load(file).Root;
                return e;
            }
        }

        // Activity.SetContentView: the layout replaces what parent showed.
        internal static View InflateInto(Context ctx, int layoutId, ViewGroup parent)
        {
            parent.RemoveAllViews();
            return From(ctx).Inflate(layoutId, parent, true);
        }

        void AddChildren(XElement parent, ViewGroup group)
        {
            foreach (var e in parent.Elements())
            {
                if (e.Name.LocalName != "include")
                {
                    group.AddView(Create(e));
                    continue;
                }
                var view = Inflate(ResourceTable.Ref((string)e.Attribute("layout")), group, false);
                Read(view, e);
                group.AddView(view);
            }
        }

        View Create(XElement e)
        {
            var name = e.Name.LocalName;
            Type type;
            lock (_types)
                if (!_types.TryGetValue(name, out type))
                {
                    var names = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name };
                    // A tag that names no known concrete View type becomes a FrameLayout here,
                    // where Android's inflater fails with an InflateException.
                    _types[name] = type = (from a in AppDomain.CurrentDomain.GetAssemblies()
                                           from n in names
                                           select a.GetType(n, false, true)).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t) && !t.IsAbstract) ?? typeof(FrameLayout);
                }
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            // Views get a null attribute set here, while Android passes the XML attributes; only
            // what Read copies reaches the view.
            var view = (View)(ctor != null ? ctor.Invoke(new object[] { Context, null }) : Activator.CreateInstance(type, Context));
            Read(view, e);
            if (view is ViewGroup group)
                AddChildren(e, group);
            return view;
        }

        void Read(View view, XElement e)
        {
            string A(string name) => (string)e.Attribute(Android + name);
            var id = ResourceTable.Ref(A("id"));
            if (id != 0)
                view.Id = id;
            if (A("visibility") is string visibility)
                view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (A("enabled") == "false")
                view.Enabled = false;
            if (view is TextView text)
            {
                if (A("text") is string s)
                    text.Text = ResourceTable.Text(Context, s);
                if (A("hint") is string hint)
                    text.Hint = ResourceTable.Text(Context, hint);
                if (A("imeOptions") is string ime && Enum.TryParse(ime.Split('|')[0].Replace("action", ""), true, out ImeAction action))
                    text.ImeOptions = action;
            }
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context _context;

        public MenuInflater(Context context) { _context = context; }

        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var e in LayoutInflater.Xml(menuRes).Descendants("item"))
            {
                string A(string name) => (string)e.Attribute(LayoutInflater.Android + name);
                var item = (MenuItem)menu.Add(0, ResourceTable.Ref(A("id")), 0, ResourceTable.Text(_context, A("title")));
                var icon = ResourceTable.Ref(A("icon"));
                item.Icon = icon == 0 ? null : Drawable.FromResource(_context, icon);
                item.IsVisible = A("visible") != "false";
            }
        }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        Drawable Icon { get; }
        bool IsVisible { get; }
        ICharSequence TitleFormatted { get; }
    }

    internal class Menu : Java.Lang.Object, IMenu
    {
        readonly List<IMenuItem> _items = new List<IMenuItem>();

        internal Menu(Context context) { }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // groupId and order are ignored here, so items stay in the order they were added;
            // Android sorts them by order.
            var item = new MenuItem { ItemId = itemId, Title = title };
            _items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id) => _items.Find(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => _items[index];
        public int Size() => _items.Count;
    }

    // TitleFormatted also carries the texts drawn by the icon (e.g. the cart badge's count), so the screen shows them.
    internal class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal string Title;

        public int ItemId { get; internal set; }
        public Drawable Icon { get; internal set; }
        public bool IsVisible { get; internal set; } = true;
        public ICharSequence TitleFormatted => new Java.Lang.String(string.Join(" ", new[] { Title, Icon?.DrawnText() }.Where(s => !string.IsNullOrEmpty(s))));
    }

    [Flags]
    public enum WindowManagerFlags
    {
        NotTouchable = 0x10,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    [Flags]
    public enum SoftInput
    {
        StateVisible = 4
    }

    public class Window : Java.Lang.Object
    {
        public Window(Context context) { }

        /// <summary>
        /// Every Window call does nothing here, where Android changes the window's flags, size and
        /// keyboard mode.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
        public void ClearFlags(WindowManagerFlags flags) { }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
        public void SetLayout(int width, int height) { }
        public void SetSoftInputMode(SoftInput mode) { }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Search = 3,
        Done = 6
    }

    public enum HideSoftInputFlags
    {
        None = 0
    }

    // There is no keyboard to hide.
    public class InputMethodManager : Java.Lang.Object
    {
        InputMethodManager() { }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }
}
