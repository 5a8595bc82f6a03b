/*
 * RecyclerView view holders whose constructors attach click handlers to the supplied callbacks.
 * Handlers pass AdapterPosition as read at click time, so the index stays current after items
 * move. The TextView properties are not set by these constructors and must be assigned by whoever
 * creates the holder.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace Velrevel.droid.Classes.ViewHolders
{
	public class DefaultViewHolder : RecyclerView.ViewHolder
	{
		public TextView Text { get; set; }

		public DefaultViewHolder(View view) : base(view) { }

		public DefaultViewHolder(View view, Action<int> viewListener) : base(view)
		{
			// If the item has already been removed when the click arrives, AdapterPosition is
			// RecyclerView.NoPosition (-1).
			view.Click += (sender, e) => viewListener(AdapterPosition);
		}

		public DefaultViewHolder(View view, Action viewListener) : base(view)
		{
			view.Click += (sender, e) => viewListener();
		}
	}

	public class DetailViewHolder : DefaultViewHolder
	{
		public TextView Detail { get; set; }
		public TextView ActionDescription { get; set; }

		public DetailViewHolder(View view) : base(view) { }
		public DetailViewHolder(View view, Action<int> viewListener) : base(view, viewListener) { }
		public DetailViewHolder(View view, Action viewListener) : base(view, viewListener) { }
	}

	public class ListHeaderViewHolder : DetailViewHolder
	{
		public LinearLayout MedicineLayout { get; set; }
		public LinearLayout TownLayout { get; set; }
		public LinearLayout AddressLayout { get; set; }
		public TextView MedicineHeader { get; set; }
		public TextView MedicineDosage { get; set; }
		public TextView ChooseDosage { get; set; }
		public TextView Address { get; set; }
		public TextView ChangeAddress { get; set; }
		public TextView AddressHint { get; set; }

		/// <summary>
		/// Only the one-argument base constructor runs, so the row itself gets no click handler.
		/// The town layout gets one callback, while the address layout and the hint share the
		/// other.
		/// </summary>
		public ListHeaderViewHolder(View view, LinearLayout medicineLayout, LinearLayout townLayout, LinearLayout addressLayout, TextView addressHint, Action changeTownListener, Action changeAddressListener) : base(view)
		{
			MedicineLayout = medicineLayout;
			TownLayout = townLayout;
			AddressLayout = addressLayout;
			AddressHint = addressHint;
			TownLayout.Click += (sender, e) => changeTownListener();
			AddressLayout.Click += (sender, e) => changeAddressListener();
			AddressHint.Click += (sender, e) => changeAddressListener();
		}

		/// <summary>
		/// This uses +=, so each call adds another handler and any earlier one keeps firing.
		/// </summary>
		public void SetMedicineLayoutListener(Action changeDosageListener)
		{
			MedicineLayout.Click += (sender, e) => changeDosageListener();
		}
	}

	public class NearbyListHeaderViewHolder : DetailViewHolder
	{
		public TextView MedicineHeader { get; set; }
		public TextView MedicineDosage { get; set; }

		public NearbyListHeaderViewHolder(View view) : base(view) { }
	}

	public class RemovableViewHolder : DefaultViewHolder
	{
		public ImageButton RemoveButton { get; private set; }

		/// <summary>
		/// Chains to the one-argument base constructor and attaches the row handler itself, so a
		/// row click fires once. The remove button reports the same adapter position.
		/// </summary>
		public RemovableViewHolder(View view, Action<int> viewListener, ImageButton removeButton, Action<int> removeListener) : base(view)
		{
			view.Click += (o, e) => viewListener(AdapterPosition);

			RemoveButton = removeButton;
			RemoveButton.Click += (o, e) => removeListener(AdapterPosition);
		}
	}

	public class RemovableDetailViewHolder : RemovableViewHolder
	{
		public TextView Detail { get; set; }

		public RemovableDetailViewHolder(View view, Action<int> viewListener, ImageButton removeButton, Action<int> removeListener) : base(view, viewListener, removeButton, removeListener) { }
	}
}
