/*
 * Lists regions as single-line text rows and reports a tapped row through ItemClick with its
 * Region. LoadData replaces the region list with a copy of the given list, and ClearData empties
 * it. Neither notifies the RecyclerView, so the caller has to refresh it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes.ViewHolders;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Classes.Adapters
{
    public class RegionsRecyclerAdapter : RecyclerView.Adapter
    {
        private List<Region> _regions = new List<Region>();

        #region Events
        public event EventHandler<Region> ItemClick;
        #endregion

        public RegionsRecyclerAdapter(List<Region> regions)
        {
            LoadData(regions);
        }

        #region Creating ViewHolders
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.MedicinesInPharmacyItem, parent, false);
            TextView text = view.FindViewById<TextView>(Resource.Id.medicine_name);

            return new DefaultViewHolder(view, OnItemClick) { Text = text };
        }
        #endregion

        #region Filling ViewHolders
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // A position beyond the list leaves the row unbound instead of throwing.
            var region = _regions.ElementAtOrDefault(position);

            if (region == null)
            {
                return;
            }

            switch (holder)
            {
                case DefaultViewHolder defaultViewHolder:
                {
                    // The text is the precise address followed by the town, joined by a comma and
                    // a space.
                    defaultViewHolder.Text.Text = region.PreciseAddress + ", " + region.TownName;
                    break;
                }
            }
        }
        #endregion
        public override int ItemCount => _regions.Count;

        #region Events
        private void OnItemClick(int position)
        {
            // Indexes the list directly, so a tap whose position is no longer in the list throws.
            ItemClick?.Invoke(this, _regions[position]);
        }
        #endregion

        /// <summary>
        /// Every row has the same type; the layout id simply serves as that type's value.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return Resource.Layout.MedicinesInPharmacyItem;
        }

        public void LoadData(List<Region> regions)
        {
            _regions = new List<Region>(regions);
        }

        public void ClearData()
        {
            _regions = new List<Region>();
        }
    }
}
