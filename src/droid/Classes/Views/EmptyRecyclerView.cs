/*
 * A RecyclerView that swaps itself for a separate empty view when its adapter has nothing to show.
 * An EmptyObserver is registered on each adapter passed to SetAdapter and removed from the
 * previous one, and it reruns CheckIfEmpty when the data changes. SetEmptyView also checks at
 * once, so the two setters can be called in either order.
 */
using System;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;

namespace Velrevel.droid.Classes.Views
{
	public class EmptyRecyclerView : RecyclerView
	{
		View EmptyView;
		EmptyObserver Observer;

		public EmptyRecyclerView(Context context) : base(context)
		{
			Observer = new EmptyObserver(this);
		}

		public EmptyRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Observer = new EmptyObserver(this);
		}

		public EmptyRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Observer = new EmptyObserver(this);
		}

		private void CheckIfEmpty()
		{
			var adapter = GetAdapter();
			if (EmptyView != null && adapter != null)
			{
				// Empty means no items, or a MainRecyclerAdapter whose single item is its
				// no-internet row. For example, one item with ShowsNoInternetView true shows the
				// empty view.
				bool isEmpty = adapter.ItemCount == 0 || (adapter is Adapters.MainRecyclerAdapter mainAdapter && mainAdapter.ItemCount == 1 && mainAdapter.ShowsNoInternetView);
				EmptyView.Visibility = isEmpty ? ViewStates.Visible : ViewStates.Gone;
				this.Visibility = isEmpty ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		public override void SetAdapter(RecyclerView.Adapter adapter)
		{
			try
			{
				// Unregistering first stops the old adapter from driving this view's visibility.
				// Failures here and anywhere in the swap are reported to GAService rather than
				// thrown.
				var oldAdapter = GetAdapter();
				if (oldAdapter != null)
				{
					try
					{
						oldAdapter.UnregisterAdapterDataObserver(Observer);
					}
					catch(Exception e)
					{
						GAService.GetGASInstance().TrackAppException("Unregister Observer", e);
					}
				}

				base.SetAdapter(adapter);
				if (adapter != null)
				{
					adapter.RegisterAdapterDataObserver(Observer);
				}
				CheckIfEmpty();
			}
			catch(Exception e)
			{
				GAService.GetGASInstance().TrackAppException("Set Empty Adapter", e);
			}
		}

		public void SetEmptyView(View emptyView)
		{
			EmptyView = emptyView;
			CheckIfEmpty();
		}

		/// <summary>
		/// Observer that listens to when the adapter's data is altered.
		/// </summary>
		private class EmptyObserver : AdapterDataObserver
		{
			EmptyRecyclerView _recyclerView;

			public EmptyObserver(EmptyRecyclerView recyclerView)
			{
				_recyclerView = recyclerView;
			}

			public override void OnChanged()
			{
				base.OnChanged();
				_recyclerView.CheckIfEmpty();
			}

			/// <summary>
			/// Only full changes, insertions and removals trigger a recheck; range updates and
			/// moves leave the item count unchanged.
			/// </summary>
			public override void OnItemRangeInserted(int positionStart, int itemCount)
			{
				base.OnItemRangeInserted(positionStart, itemCount);
				_recyclerView.CheckIfEmpty();
			}

			public override void OnItemRangeRemoved(int positionStart, int itemCount)
			{
				base.OnItemRangeRemoved(positionStart, itemCount);
				_recyclerView.CheckIfEmpty();
			}
		}
	}
}
