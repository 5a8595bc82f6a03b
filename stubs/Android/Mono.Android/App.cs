// Stand-in for Mono.Android's Android.App (Activity with its lifecycle on the device's back stack, Application, Dialog,
// the framework fragments) and Android.Views.ContextThemeWrapper; StandIn.FragmentCore/FragmentManagerCore drive both
// the framework and the support fragments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : ContextWrapper
    {
        public static Context Context => StandIn.Device.AppContext;
    }

    public class Activity : ContextThemeWrapper
    {
        ViewGroup _root;
        Window _window;
        MenuInflater _menuInflater;
        FragmentManager _fragmentManager;
        internal Activity Caller;
        internal int RequestCode;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal bool IsResumed;
        internal IMenu OptionsMenu;
        internal readonly List<StandIn.FragmentManagerCore> Managers = new List<StandIn.FragmentManagerCore>();

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public Window Window => _window ??= new Window(this);
        public MenuInflater MenuInflater => _menuInflater ??= new MenuInflater(this);
        public FragmentManager FragmentManager => _fragmentManager ??= new FragmentManager(this, null);
        /// <summary>
        /// Always the content root here; Android gives the view that holds focus, or null when none
        /// does.
        /// </summary>
        public View CurrentFocus => ContentRoot;
        internal ViewGroup ContentRoot => _root ??= new FrameLayout(this);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public View FindViewById(int id) => ContentRoot.FindViewById(id);
        public void SetContentView(int layoutResID)
        {
            ContentRoot.RemoveAllViews();
            LayoutInflater.InflateInto(this, layoutResID, ContentRoot);
        }
        public void RunOnUiThread(Action action) => StandIn.Device.RunOnUi(action);

        public void Finish()
        {
            IsFinishing = true;
            StandIn.Device.Finish(this);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void StartActivityForResult(Intent intent, int requestCode) => StandIn.Device.Launch(this, intent, requestCode);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        // ---- driven by StandIn.Device ----
        internal void Create()
        {
            // Saved state is always null and there is no OnStart step; Android runs onCreate,
            // onStart, then onResume.
            OnCreate(null);
            foreach (var m in Managers.ToList())
                m.Execute();
            Resume();
            var menu = new Menu(this);
            OptionsMenu = OnCreateOptionsMenu(menu) ? menu : null;
        }

        internal void Resume()
        {
            if (IsResumed)
                return;
            IsResumed = true;
            OnResume();
            foreach (var m in Managers.ToList())
                m.Resume();
        }

        internal void Pause()
        {
            if (!IsResumed)
                return;
            IsResumed = false;
            foreach (var m in Managers.ToList())
                m.Pause();
            OnPause();
        }

        /// <summary>
        /// Neither OnStop nor OnDestroy is called here, unlike Android, where finishing an activity
        /// runs both.
        /// </summary>
        internal void Destroy()
        {
            IsFinishing = true;
            foreach (var m in Managers.ToList())
                m.Destroy();
        }

        internal void Deliver(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal IMenuItem MenuItem(int id)
        {
            for (var i = 0; OptionsMenu != null && i < OptionsMenu.Size(); i++)
                if (OptionsMenu.GetItem(i).ItemId == id)
                    return OptionsMenu.GetItem(i);
            return id == Android.Resource.Id.Home && HomeAsUp ? new Menu(this).Add(0, id, 0, "home") : throw new ArgumentException("no menu item " + StandIn.ResourceTable.NameOf(id));
        }

        internal virtual bool HomeAsUp => false;
        internal virtual string BarTitle => "";

        internal void Describe(StringBuilder sb)
        {
            sb.AppendLine("activity: " + GetType().Name + BarTitle);
            ContentRoot.Describe(sb, 1);
            var items = new List<string>();
            for (var i = 0; OptionsMenu != null && i < OptionsMenu.Size(); i++)
            {
                var item = OptionsMenu.GetItem(i);
                if (item.IsVisible)
                    items.Add(StandIn.ResourceTable.NameOf(item.ItemId) + (string.IsNullOrEmpty(item.TitleFormatted?.ToString()) ? "" : " \"" + item.TitleFormatted + "\""));
            }
            if (items.Count > 0)
                sb.AppendLine("menu: " + string.Join(", ", items));
        }
    }

    public class Dialog : Java.Lang.Object
    {
        Window _window;
        internal Activity Owner;

        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public Window Window => _window ??= new Window(Context);

        public T FindViewById<T>(int id) where T : View => (T)Content?.FindViewById(id);

        public virtual void Show()
        {
            Owner = StandIn.Device.CurrentActivity;
            if (!StandIn.Device.Dialogs.Contains(this))
                StandIn.Device.Dialogs.Add(this);
        }

        public virtual void Dismiss()
        {
            StandIn.Device.Dialogs.Remove(this);
        }

        // ---- driven by StandIn.Device ----
        internal virtual View Content => null;

        internal virtual Action Choose(string what) => throw new ArgumentException("this dialog has no " + what);

        internal virtual void Describe(StringBuilder sb)
        {
            sb.AppendLine("dialog:");
            Content?.Describe(sb, 1);
        }
    }

    public class Fragment : StandIn.FragmentCore
    {
        public Activity Activity => Host;
    }

    public class FragmentManager : StandIn.FragmentManagerCore
    {
        internal FragmentManager(Activity activity, StandIn.FragmentCore parent) : base(activity, parent) { }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly StandIn.FragmentManagerCore _manager;
        readonly List<Action> _ops = new List<Action>();
        internal FragmentTransaction(StandIn.FragmentManagerCore manager) { _manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            _ops.Add(() => _manager.Add(containerViewId, fragment));
            return this;
        }

        /// <summary>
        /// Always 0 here; Android returns the back stack entry id, or a negative number when the
        /// transaction is not on the back stack.
        /// </summary>
        public int CommitAllowingStateLoss() => _manager.Commit(_ops);
    }
}

namespace StandIn
{
    // What the framework and the support fragments share: the lifecycle their managers drive.
    public abstract class FragmentCore : Java.Lang.Object
    {
        internal Android.App.Activity Host;
        internal int ContainerId;
        internal bool Hidden;
        internal bool Resumed;
        internal FragmentManagerCore Children;

        public View View { get; internal set; }
        public bool IsVisible => Host != null && !Hidden && View != null;
        /// <summary>
        /// Throws NullReferenceException once the fragment is detached; Android throws
        /// IllegalStateException for a fragment not attached to a context.
        /// </summary>
        public Resources Resources => Host.Resources;
        public void StartActivity(Intent intent) => Host.StartActivity(intent);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
    }

    public abstract class FragmentManagerCore : Java.Lang.Object
    {
        readonly Android.App.Activity _activity;
        readonly FragmentCore _parent;
        readonly List<FragmentCore> _added = new List<FragmentCore>();
        readonly List<List<Action>> _pending = new List<List<Action>>();

        internal FragmentManagerCore(Android.App.Activity activity, FragmentCore parent)
        {
            _activity = activity;
            _parent = parent;
            if (parent == null)
                activity.Managers.Add(this);
        }

        internal IEnumerable<FragmentCore> Added => _added;
        public FragmentCore FindFragmentById(int id) => _added.FindLast(f => f.ContainerId == id);

        // A commit runs from the UI queue, as on Android; ExecutePendingTransactions runs it at once.
        internal int Commit(List<Action> ops)
        {
            lock (_pending)
                _pending.Add(ops);
            Device.Post(() => Execute());
            return 0;
        }

        internal bool Execute()
        {
            var any = false;
            while (true)
            {
                List<Action> ops;
                lock (_pending)
                {
                    if (_pending.Count == 0)
                        return any;
                    ops = _pending[0];
                    _pending.RemoveAt(0);
                }
                any = true;
                foreach (var op in ops)
                    op();
            }
        }

        internal void Add(int containerId, FragmentCore f)
        {
            if (_activity.IsFinishing)
                return;
            var container = (ViewGroup)((_parent == null ? _activity.ContentRoot : _parent.View)?.FindViewById(containerId)
                ?? throw new Java.Lang.RuntimeException("No view found for id " + ResourceTable.NameOf(containerId) + " for fragment " + f.GetType().Name));
            f.ContainerId = containerId;
            Attach(f, container, true);
        }

        // Creates the fragment's view for the container; a pager adds the view itself.
        internal void Attach(FragmentCore f, ViewGroup container, bool addView)
        {
            f.Host = _activity;
            _added.Add(f);
            f.OnCreate(null);
            f.View = f.OnCreateView(LayoutInflater.From(_activity), container, null);
            if (f.View != null)
            {
                if (addView)
                    container.AddView(f.View);
                if (f.Hidden)
                    f.View.Visibility = ViewStates.Gone;
            }
            if (_activity.IsResumed)
                Resume(f);
        }

        internal void Remove(FragmentCore f)
        {
            if (!_added.Remove(f))
                return;
            Pause(f);
            f.Children?.Destroy();
            (f.View?.Parent as ViewGroup)?.RemoveView(f.View);
            f.Host = null;
        }

        internal void Replace(int containerId, FragmentCore f)
        {
            foreach (var old in _added.Where(o => o.ContainerId == containerId).ToList())
                Remove(old);
            Add(containerId, f);
        }

        internal void SetHidden(FragmentCore f, bool hidden)
        {
            if (f.Hidden == hidden)
                return;
            f.Hidden = hidden;
            if (f.View != null)
                f.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
        }

        static void Resume(FragmentCore f)
        {
            if (f.Resumed || f.Host == null)
                return;
            f.Resumed = true;
            f.OnResume();
            f.Children?.Resume();
        }

        /// <summary>
        /// The fragment's own pause, stop and destroy callbacks are never called, unlike Android.
        /// </summary>
        static void Pause(FragmentCore f)
        {
            if (!f.Resumed)
                return;
            f.Resumed = false;
            f.Children?.Pause();
        }

        internal void Resume() => _added.ToList().ForEach(Resume);
        internal void Pause() => _added.ToList().ForEach(Pause);
        internal void Destroy() => _added.ToList().ForEach(Remove);
    }
}
