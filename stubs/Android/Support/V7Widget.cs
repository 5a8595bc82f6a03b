// Stand-in for Xamarin.Android.Support.v7.RecyclerView and v7.AppCompat's Android.Support.V7.Widget: a RecyclerView
// that, whenever its adapter is set or notified, creates and binds a holder for every position and shows them as rows.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        readonly List<ViewHolder> _holders = new List<ViewHolder>();
        readonly RecycledViewPool _pool = new RecycledViewPool();
        Adapter _adapter;
        bool _pending;

        public RecyclerView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

        public virtual void SetAdapter(Adapter adapter)
        {
            if (_adapter != null)
                _adapter.Changed -= Rebind;
            _adapter = adapter;
            if (adapter != null)
                adapter.Changed += Rebind;
            Rebind();
        }

        public Adapter GetAdapter() => _adapter;
        /// <summary>
        /// The layout manager is ignored, so rows are built with or without one. RecyclerView lays
        /// out no rows until one is set.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) { }
        /// <summary>
        /// Decorations are dropped, so their offsets and drawing never apply.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) { }
        public void RemoveItemDecoration(ItemDecoration decor) { }
        public RecycledViewPool GetRecycledViewPool() => _pool;
        public int GetChildAdapterPosition(View child) => _holders.Find(h => h.ItemView == child)?.AdapterPosition ?? -1;

        internal View RowView(int position) => position >= 0 && position < _holders.Count ? _holders[position].ItemView : throw new ArgumentException("no row " + position);

        // The rows are laid out from the UI queue, as on Android, once per batch of changes.
        void Rebind()
        {
            if (_pending)
                return;
            _pending = true;
            StandIn.Device.Post(() =>
            {
                _pending = false;
                foreach (var h in _holders)
                    h.AdapterPosition = -1;
                _holders.Clear();
                RemoveAllViews();
                // A holder is created and bound for every position on each change, even when only
                // one item changed, and none is reused. RecyclerView creates only the holders it
                // shows and recycles them.
                for (var i = 0; _adapter != null && i < _adapter.ItemCount; i++)
                {
                    var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(i));
                    holder.AdapterPosition = i;
                    _adapter.OnBindViewHolder(holder, i);
                    _holders.Add(holder);
                    AddView(holder.ItemView);
                }
            });
        }

        internal override void Describe(StringBuilder sb, int depth)
        {
            if (Visibility != ViewStates.Visible)
                return;
            if (Line(sb, depth))
                depth++;
            for (var i = 0; i < ChildCount; i++)
            {
                sb.Append(' ', depth * 2).AppendLine("row " + i + ":");
                GetChildAt(i).Describe(sb, depth + 1);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            readonly List<AdapterDataObserver> _observers = new List<AdapterDataObserver>();
            internal event Action Changed;

            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void RegisterAdapterDataObserver(AdapterDataObserver observer) => _observers.Add(observer);
            public void UnregisterAdapterDataObserver(AdapterDataObserver observer) => _observers.Remove(observer);

            public void NotifyDataSetChanged() => Notify(o => o.OnChanged());
            public void NotifyItemChanged(int position) => Notify(o => o.OnItemRangeChanged(position, 1));
            public void NotifyItemInserted(int position) => Notify(o => o.OnItemRangeInserted(position, 1));
            public void NotifyItemRemoved(int position) => NotifyItemRangeRemoved(position, 1);
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Notify(o => o.OnItemRangeRemoved(positionStart, itemCount));

            void Notify(Action<AdapterDataObserver> call)
            {
                Changed?.Invoke();
                foreach (var o in _observers.ToArray())
                    call(o);
            }
        }

        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged() { }
            public virtual void OnItemRangeChanged(int positionStart, int itemCount) { }
            public virtual void OnItemRangeInserted(int positionStart, int itemCount) { }
            public virtual void OnItemRangeRemoved(int positionStart, int itemCount) { }
        }

        // AdapterPosition is the row's position in the current rows, -1 once the row is gone.
        public abstract class ViewHolder : Java.Lang.Object
        {
            public ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void OnDrawOver(Canvas c, RecyclerView parent, State state) { }
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) { }
        }

        public class State : Java.Lang.Object
        {
        }

        public class RecycledViewPool : Java.Lang.Object
        {
            /// <summary>
            /// Does nothing, because no holder is ever put in this pool.
            /// </summary>
            public void Clear() { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public string Title { get; set; }

        internal override string Details => string.IsNullOrEmpty(Title) ? null : Quote(Title);
    }
}
