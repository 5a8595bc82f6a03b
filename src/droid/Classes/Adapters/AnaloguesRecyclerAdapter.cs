/*
 * Flattens a medicine's groups of analogue goods into one row list for a RecyclerView. The list
 * starts with a medicine header, then each non-empty group adds a section header followed by its
 * goods. The row list is built once in the constructor. GetItemViewType reports each row's enum
 * value, OnCreateViewHolder inflates a layout for that value, and OnBindViewHolder fills it from
 * the same row. Only goods rows get a click callback, which turns the tapped row's goods into a
 * MedicineItem and raises ItemClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes.ViewHolders;
using Velrevel.shared;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Classes.Adapters
{
	public class AnaloguesRecyclerAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// Flat row list that every adapter method indexes by position. It stays empty when there
		/// are no goods, so ItemCount is 0 and not even the medicine header is shown.
		/// </summary>
		List<AnaloguesObject> _analoguesObjects = new List<AnaloguesObject>();

		public AnaloguesRecyclerAdapter(string medicineHeader, List<Group> groups)
		{
			// If groups is null or every group is empty, nothing is added. Example: groups with 0,
			// 2 and 1 goods give six rows: header, section, 2 goods, section, 1 goods.
			if (ThereAreAnalogues(groups))
			{
				// Removing empty lists
				foreach (var group in groups.Where(gr => gr.Goods.Count == 0).ToArray())
				{
					// This edits the caller's list itself, so the passed groups lose their empty
					// entries. ToArray takes the matches first, so the list is not changed while
					// it is being enumerated.
					groups.Remove(group);
				}

				_analoguesObjects.Add(new AnaloguesObject(AnaloguesObject.AnaloguesObjectType.MedicineHeader,
				                                          medicineHeader));

				foreach (var group in groups)
				{
					_analoguesObjects.Add(new AnaloguesObject(AnaloguesObject.AnaloguesObjectType.SectionHeader,
					                                          group.Title));

					foreach (var goods in group.Goods)
					{
						_analoguesObjects.Add(new AnaloguesObject(goods));
					}
				}
			}
		}

		bool ThereAreAnalogues(List<Group> groups)
		{
			if (groups == null) return false;

			for (int i = 0; i < groups.Count; i++)
			{
				if (groups[i].Goods.Count > 0) return true;
			}

			return false;
		}

		#region implemented abstract members of RecyclerView.Adapter

		/// <summary>
		/// viewType is the enum value from GetItemViewType, and unknown values fall back to the
		/// goods layout. Both header kinds use DefaultViewHolder with different layouts and are
		/// created without a click callback.
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			switch (viewType)
			{
				case (int)AnaloguesObject.AnaloguesObjectType.MedicineHeader:
					{
						View view = LayoutInflater.From(parent.Context).
						                          Inflate(Resource.Layout.holder_default, parent, false);

						var text = view.FindViewById<TextView>(Resource.Id.Text);

						return new DefaultViewHolder(view) { Text = text };
					}
				case (int)AnaloguesObject.AnaloguesObjectType.SectionHeader:
					{
						View view = LayoutInflater.From(parent.Context).
						                          Inflate(Resource.Layout.holder_blue_background_header, parent, false);

						var text = view.FindViewById<TextView>(Resource.Id.Text);

						return new DefaultViewHolder(view) { Text = text };
					}
				case (int)AnaloguesObject.AnaloguesObjectType.Goods:
				default:
					{
						var view = LayoutInflater.From(parent.Context).
						                         Inflate(Resource.Layout.main_medicine_item, parent, false);
						var dosageName = view.FindViewById<TextView>(Resource.Id.RepositoryDosageName);
						var dosageProducer = view.FindViewById<TextView>(Resource.Id.RepositoryDosageProducer);
						var dosagePrice = view.FindViewById<TextView>(Resource.Id.RepositoryDosagePrice);

						// The holder calls OnItemClick with its current adapter position when its
						// view is tapped.
						return new GoodsView(view, OnItemClick) { DosageName = dosageName, DosageProducer = dosageProducer, DosagePrice = dosagePrice };
					}
			}
		}

		/// <summary>
		/// The cast matches the holder that OnCreateViewHolder made for this row's view type.
		/// </summary>
		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var currentObject = _analoguesObjects[position];

			switch(currentObject.Type)
			{
				case AnaloguesObject.AnaloguesObjectType.MedicineHeader:
				case AnaloguesObject.AnaloguesObjectType.SectionHeader:
					{
						var analoguesHolder = holder as DefaultViewHolder;

						analoguesHolder.Text.Text = currentObject.Text;
						break;
					}
				case AnaloguesObject.AnaloguesObjectType.Goods:
					{
						var analoguesHolder = holder as GoodsView;

						analoguesHolder.DosageName.Text = currentObject.Goods.FullName;
						analoguesHolder.DosageProducer.Text = currentObject.Goods.DosageProducer;

						// An unknown price clears the text, so a recycled holder does not keep
						// another row's price. A known price shows its HTML rendering as styled
						// text.
						if (!currentObject.Goods.DosagePrice.IsUnknown)
						{
							analoguesHolder.DosagePrice.TextFormatted = currentObject.Goods.DosagePrice.ToHtmlString().FromHtml();
						}
						else
						{
							analoguesHolder.DosagePrice.Text = string.Empty;
						}
						break;
					}
			}	
		}

		public override int ItemCount
		{
			get { return _analoguesObjects.Count; }
		}

		#endregion

		public class GoodsView : RecyclerView.ViewHolder
		{
			public TextView DosageName { get; set; }
			public TextView DosageProducer { get; set; }
			public TextView DosagePrice { get; set; }

			public GoodsView(View view, Action<int> viewListener) : base(view)
			{
				view.Click += (sender, e) => viewListener.Invoke(AdapterPosition);
			}
		}

		#region Private Members

		/// <summary>
		/// A single row. Header rows set Text and goods rows set Goods; the other member stays
		/// null.
		/// </summary>
		class AnaloguesObject
		{
			public enum AnaloguesObjectType
			{
				MedicineHeader,
				SectionHeader,
				Goods
			}

			public AnaloguesObjectType Type { get; private set; }
			public string Text { get; private set; }
			public Goods Goods { get; private set; }

			public AnaloguesObject(AnaloguesObjectType type, string text)
			{
				Type = type;
				Text = text;
			}

			public AnaloguesObject(Velrevel.shared.Classes.Goods goods)
			{
				Type = AnaloguesObjectType.Goods;
				Goods = goods;
			}
		}


		#endregion

		public event EventHandler<MedicineItem> ItemClick;

		#region Adapter Delegate Methods

		/// <summary>
		/// Only goods rows have this callback, so Goods is set here. The event carries the goods'
		/// medicine id, with its name wrapped as a MultilingualProperty Value.
		/// </summary>
		void OnItemClick(int position)
		{
			var analoguesObject = _analoguesObjects[position];

			ItemClick?.Invoke(this, new MedicineItem
			{
				MedicineId = analoguesObject.Goods.MedicineId,
				MedicineName = new MultilingualProperty { Value = analoguesObject.Goods.MedicineName }
			});
		}

		/// <summary>
		/// The view types are MedicineHeader 0, SectionHeader 1 and Goods 2.
		/// </summary>
		public override int GetItemViewType(int position)
		{
			return (int)_analoguesObjects[position].Type;
		}

		#endregion
	}
}
