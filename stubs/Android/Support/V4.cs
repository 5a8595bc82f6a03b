// Stand-in for Xamarin.Android.Support.v4: support fragments (driven by StandIn.FragmentManagerCore), FragmentActivity,
// FragmentPagerAdapter, ContextCompat, and the Android.Support.V4.Content.Res namespace the app imports.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Support.V4.App
{
    public class Fragment : StandIn.FragmentCore
    {
        public FragmentActivity Activity => Host as FragmentActivity;
        public FragmentManager ChildFragmentManager => (FragmentManager)(Children ??= new FragmentManager(Host, this));
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager _manager;
        public FragmentManager SupportFragmentManager => _manager ??= new FragmentManager(this, null);
    }

    public class FragmentManager : StandIn.FragmentManagerCore
    {
        internal FragmentManager(Android.App.Activity activity, StandIn.FragmentCore parent) : base(activity, parent) { }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public bool ExecutePendingTransactions() => Execute();
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        readonly List<Action> _ops = new List<Action>();
        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        FragmentTransaction Op(Action op)
        {
            _ops.Add(op);
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Op(() => _manager.Add(containerViewId, fragment));
        /// <summary>
        /// The tag is dropped, so a fragment added this way cannot be found by it later. The
        /// support library keeps the tag for FindFragmentByTag.
        /// </summary>
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op(() => _manager.Add(containerViewId, fragment));
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op(() => _manager.Replace(containerViewId, fragment));
        public FragmentTransaction Hide(Fragment fragment) => Op(() => _manager.SetHidden(fragment, true));
        public FragmentTransaction Show(Fragment fragment) => Op(() => _manager.SetHidden(fragment, false));
        /// <summary>
        /// Animations are ignored here, whereas the support library applies them to the operations
        /// added after this call.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
        public int CommitAllowingStateLoss() => _manager.Commit(_ops);
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager _fm;
        protected FragmentPagerAdapter(FragmentManager fm) { _fm = fm; }
        public abstract Fragment GetItem(int position);

        internal override global::Android.Views.View PageView(ViewGroup container, int position)
        {
            var f = GetItem(position);
            if (f.Host == null)
                _fm.Attach(f, container, false);
            return f.View;
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
        public static Drawable GetDrawable(Context context, int id) => Drawable.FromResource(context, id);
    }
}

namespace Android.Support.V4.Content.Res
{
    public static class ResourcesCompat
    {
    }
}
