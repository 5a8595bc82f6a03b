/*
 * Shows a flat list of strings, one row per item, all in the same inflated row layout. The holder
 * is handed OnItemClick as its tap callback, which raises ItemClick with the row position. The
 * list reference is kept as given, not copied.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Velrevel.droid.Classes.ViewHolders;

namespace Velrevel.droid.Classes.Adapters
{
    public class DefaultRecyclerAdapter : RecyclerView.Adapter
    {
        private List<string> _items;
        public event EventHandler<int> ItemClick;

        public DefaultRecyclerAdapter(List<string> items)
        {
            _items = items;
        }

        /// <summary>
        /// viewType is not read, because every row uses the one layout.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.medicine_in_search_smg_view, parent, false);
            TextView text = view.FindViewById<TextView>(Resource.Id.medicine_in_search_smg_view_text);

            return new DefaultViewHolder(view, OnItemClick) { Text = text };
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as DefaultViewHolder).Text.Text = _items[position];
        }

        public override int ItemCount
        {
            get { return _items.Count; }
        }

        void OnItemClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }

        /// <summary>
        /// The layout resource id serves as the view type. It is the same for every position, so
        /// all rows share one holder type.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return Resource.Layout.medicine_in_search_smg_view;
        }
    }
}
