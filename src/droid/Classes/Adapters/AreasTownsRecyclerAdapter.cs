/*
 * Groups regions by area name into a flat row list for a RecyclerView, with a header row for each
 * area followed by its towns. LoadData builds the list, and GetItemViewType, OnCreateViewHolder
 * and OnBindViewHolder all read it by position. Only town rows get a click callback, and tapping
 * one raises ItemClick with its Region.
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
	public class AreasTownsRecyclerAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// LoadData replaces this list as a whole rather than editing it in place.
		/// </summary>
		List<AreasTownsObject> _areasTownsObjects = new List<AreasTownsObject>();

		public AreasTownsRecyclerAdapter(List<Region> regions)
		{
			LoadData(regions);
		}

		#region implemented abstract members of RecyclerView.Adapter

		/// <summary>
		/// Both row kinds use DefaultViewHolder. Headers get the blue header layout and no
		/// callback, while towns get the default layout plus OnItemClick. Unknown view types fall
		/// back to the town form.
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			switch (viewType)
			{
				case (int)AreasTownsObject.AreasTownsObjectType.SectionHeader:
					{
						View view = LayoutInflater.From(parent.Context).
						                          Inflate(Resource.Layout.holder_blue_background_header, parent, false);
						
						var text = view.FindViewById<TextView>(Resource.Id.Text);

						return new DefaultViewHolder(view) { Text = text };
					}
				case (int)AreasTownsObject.AreasTownsObjectType.Town:
				default:
					{
						View view = LayoutInflater.From(parent.Context).
						                          Inflate(Resource.Layout.holder_default, parent, false);

						var text = view.FindViewById<TextView>(Resource.Id.Text);

						return new DefaultViewHolder(view, OnItemClick) { Text = text };
					}
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var currentObject = _areasTownsObjects[position];

			switch (currentObject.Type)
			{
				case AreasTownsObject.AreasTownsObjectType.SectionHeader:
					{
						var areasTownsHolder = holder as DefaultViewHolder;

						areasTownsHolder.Text.Text = currentObject.AreaName;
						break;
					}
				case AreasTownsObject.AreasTownsObjectType.Town:
					{
						var areasTownsHolder = holder as DefaultViewHolder;

						areasTownsHolder.Text.Text = currentObject.Region.TownName;
						break;
					}
			}
		}

		public override int ItemCount
		{
			get { return _areasTownsObjects.Count; }
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Header rows set AreaName and town rows set Region; the other member stays null.
		/// </summary>
		class AreasTownsObject
		{
			public enum AreasTownsObjectType
			{
				SectionHeader,
				Town
			}

			public AreasTownsObjectType Type { get; private set; }
			public string AreaName { get; private set; }
			public Region Region { get; private set; }

			public AreasTownsObject(string areaName)
			{
				Type = AreasTownsObjectType.SectionHeader;
				AreaName = areaName;
			}

			public AreasTownsObject(Region region)
			{
				Type = AreasTownsObjectType.Town;
				Region = region;
			}
		}

		#endregion

		public event EventHandler<Region> ItemClick;

		#region Adapter Delegate Methods

		/// <summary>
		/// The type is checked again, so only Town rows raise ItemClick.
		/// </summary>
		void OnItemClick(int position)
		{
			var areasTownsObject = _areasTownsObjects[position];

			if (areasTownsObject.Type == AreasTownsObject.AreasTownsObjectType.Town)
			{
				ItemClick?.Invoke(this, areasTownsObject.Region);
			}
		}

		/// <summary>
		/// SectionHeader is 0 and Town is 1.
		/// </summary>
		public override int GetItemViewType(int position)
		{
			return (int)_areasTownsObjects[position].Type;
		}

		#endregion

		/// <summary>
		/// GroupBy keeps area keys in first-seen order and each group's regions in input order.
		/// Example: regions in areas A, B, A give rows A header, first region, third region, B
		/// header, second region. The rows are built in a local list and then assigned, so the
		/// adapter never reads a half-built list.
		/// </summary>
		public void LoadData(List<Region> regions)
		{
			var regionsCopy = new List<Region>(regions);
			var areasTownsObjects = new List<AreasTownsObject>();

			foreach (var regionsGroup in regionsCopy.GroupBy(x => x.AreaName))
			{
				areasTownsObjects.Add(new AreasTownsObject(regionsGroup.Key));

				foreach (var region in regionsGroup)
				{
					areasTownsObjects.Add(new AreasTownsObject(region));
				}
			}

			_areasTownsObjects = new List<AreasTownsObject>(areasTownsObjects);
		}
	}
}
