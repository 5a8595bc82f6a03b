/*
 * A RecyclerView row holding a wide button: tapping either the row or the button calls the same
 * callback with the current adapter position. ButtonHint is not set here.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace Velrevel.droid.Classes.ViewHolders
{
	public class WideButtonRowViewHolder : RecyclerView.ViewHolder
	{
		public TextView ButtonHint { get; set; }
		public Button Button { get; set; }

		public WideButtonRowViewHolder(View view) : base(view) { }

		public WideButtonRowViewHolder(View view, Button button, Action<int> viewListener) : base(view)
		{
			view.Click += (sender, e) => viewListener(AdapterPosition);
			Button = button;
			Button.Click += (sender, e) => viewListener(AdapterPosition);
		}
	}
}
