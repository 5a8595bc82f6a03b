/*
 * Shows a list of strings in removable rows and reports row clicks and remove-button clicks as
 * positions through `ItemClick` and `RemoveButtonClick`, leaving the list itself to the caller.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes.ViewHolders;

namespace Velrevel.droid.Classes.Adapters
{
    public class RemovableRecyclerAdapter : RecyclerView.Adapter
    {
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> RemoveButtonClick;

        private List<string> _list;

        public RemovableRecyclerAdapter(List<string> list)
        {
            _list = list;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.favoriteslistitem_medicine, parent, false);
            var removeButton = view.FindViewById<ImageButton>(Resource.Id.remove_button);
            // Both callbacks receive the holder's adapter position, which equals the index into
            // `_list`.
            return new RemovableViewHolder(view, OnItemClick, removeButton, OnRemoveButtonClick)
            { Text = view.FindViewById<TextView>(Resource.Id.text) };
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = holder as RemovableViewHolder;
            item.Text.Text = _list[position];
        }

        public override int ItemCount => _list.Count;

        private void OnItemClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }

        private void OnRemoveButtonClick(int position)
        {
            RemoveButtonClick?.Invoke(this, position);
        }

        /// <summary>
        /// Every row has the same type. The layout id serves only as one constant value and matches
        /// the layout inflated in `OnCreateViewHolder`.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return Resource.Layout.favoriteslistitem_medicine;
        }
    }
}
