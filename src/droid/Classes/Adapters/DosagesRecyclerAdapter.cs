/*
 * Lists dosages under one fixed header row, so adapter positions are dosage indexes shifted by
 * one. GetItemViewType marks position 0 as the header (type 0) and every other position as a
 * dosage (type 1). Creating and binding holders both switch on that type, and clicks report the
 * dosage index through ItemClick.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes.ViewHolders;
using Velrevel.shared.Classes;

using Android.Support.V7.Widget;

namespace Velrevel.droid.Classes.Adapters
{
	public class DosagesRecyclerAdapter : RecyclerView.Adapter
	{
		protected Context _context;
		/// <summary>
		/// Held by reference, not copied, so ItemCount and binding read the caller's list directly.
		/// </summary>
		protected List<Dosage> _dosages;

		public event EventHandler<int> ItemClick;

		#region Constructors

		public DosagesRecyclerAdapter(Context context, List<Dosage> dosageItems)
		{
			_context = context;
			_dosages = dosageItems;
		}

		#endregion

		#region implemented abstract members of RecyclerView.Adapter

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			switch (viewType)
			{
				case 0:
					{
						View headerView = LayoutInflater.From(parent.Context).
											  Inflate(Resource.Layout.holder_blue_background_header, parent, false);

						var textHeader = headerView.FindViewById<TextView>(Resource.Id.Text);

						return new DefaultViewHolder(headerView) { Text = textHeader };
					}
				case 1:	
				default:
					{
						View view = LayoutInflater.From(parent.Context).
						                          Inflate(Resource.Layout.holder_default, parent, false);

						var text = view.FindViewById<TextView>(Resource.Id.Text);

						return new DefaultViewHolder(view, OnItemClick) {Text = text};
					}
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			switch(GetItemViewType(position))
			{
				case 0:
					{
						var currentHolder = holder as DefaultViewHolder;

						currentHolder.Text.Text = _context.Resources.GetString(Resource.String.selectDosageForRepository);				
						break;
					}
				case 1:
					{
						// Position 1 shows dosage 0, and position 5 shows dosage 4.
						var currentDosageItem = _dosages[position - 1];
						var currentHolder = holder as DefaultViewHolder;
						
						currentHolder.Text.Text = currentDosageItem.DosageTitle;
						
						break;
					}
			}
		}

		public override int ItemCount
		{
			// One extra row for the header: three dosages give four rows, and an empty list still
			// shows the header.
			get { return _dosages.Count + 1; }
		}

		#endregion

		#region Adapter Delegate Methods

		/// <summary>
		/// Converts the position back to a dosage index, so tapping position 3 raises ItemClick
		/// with 2. The header holder has no callback, so only dosage rows reach this.
		/// </summary>
		void OnItemClick(int position)
		{
			ItemClick?.Invoke(this, position - 1);
		}

		public override int GetItemViewType(int position)
		{
			if (position == 0)
				return 0;

			return 1;
		}

		#endregion
	}
}
