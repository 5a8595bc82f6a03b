/*
 * Shows the user's saved pharmacies as cards with name, address, an optional schedule and phone
 * number, and buttons to dial, get directions or remove the favourite. The adapter holds the
 * caller's list by reference. Removing a pharmacy edits that list, rewrites the favourites in
 * shared preferences and tells the RecyclerView which row went. Button handlers are stored on each
 * holder so that a rebind can detach the previous pharmacy's handlers before attaching its own.
 * Removal must be confirmed in a dialog, and the remove request must succeed before anything local
 * changes.
 */
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Net;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System.Collections.Generic;
using Velrevel.shared;
using Velrevel.shared.Classes;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Velrevel.droid.Classes.Adapters
{
	public class FavoritePharmaciesRecyclerAdapter : RecyclerView.Adapter
	{
		#region Private Members

		Context _context;
		/// <summary>
		/// This is the same list the caller passed. The remove flow shrinks it, and ItemCount and
		/// positions follow the change.
		/// </summary>
		List<Pharmacy> _favoritePharmacies;

		#endregion

		public FavoritePharmaciesRecyclerAdapter(Context context, List<Pharmacy> favoritePharmacies)
		{
			_context = context;
			_favoritePharmacies = favoritePharmacies;
		}

		public class FavoritePharmacyView: RecyclerView.ViewHolder
		{

			#region Public Properties

			public TextView PharmacyName { get; set; }

			public TextView PharmacyAddress { get; set; }

			public TextView PharmacySchedule { get; set; }

			public TextView PharmacyPhoneNumber { get; set; }

			/// <summary>
			/// The buttons are set once from the constructor, while the text fields are filled by
			/// the object initializer in OnCreateViewHolder.
			/// </summary>
			public Button Directions { get; private set; }

			public Button Call { get; private set; }

			public Button Saved { get; private set; }

			/// <summary>
			/// The handlers of the row's current pharmacy, kept so a rebind can take them off
			/// before it adds its own.
			/// </summary>
			public System.EventHandler CallClick, DirectionsClick, SavedClick;

			#endregion

			public FavoritePharmacyView(View view, Button directions, Button call, Button saved) : base(view)
			{
				Directions = directions;
				Call = call;
				Saved = saved;
			}
		}

		#region implemented abstract members of RecyclerView.Adapter

		/// <summary>
		/// Every row uses a single layout, so viewType is ignored. Each button's icon goes in the
		/// top slot of its compound drawables, above the button text.
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View view = LayoutInflater.From(parent.Context).
			                          Inflate(Resource.Layout.holder_favorite_pharmacy, parent, false);

			var pharmacyName = view.FindViewById<TextView>(Resource.Id.TextPharmacyName);
			var pharmacyAddress = view.FindViewById<TextView>(Resource.Id.TextAddress);
			var pharmacySchedule = view.FindViewById<TextView>(Resource.Id.TextSchedule);
			var pharmacyPhoneNumber = view.FindViewById<TextView>(Resource.Id.TextValuePhoneNumber);

			var directions = view.FindViewById<Button>(Resource.Id.ButtonDirections);
			directions.SetCompoundDrawablesWithIntrinsicBounds(null, ContextCompat.GetDrawable(_context, Resource.Drawable.ic_directions), null, null);

			var call = view.FindViewById<Button>(Resource.Id.ButtonCall);
			call.SetCompoundDrawablesWithIntrinsicBounds(null, ContextCompat.GetDrawable(_context, Resource.Drawable.ic_call), null, null);

			var saved = view.FindViewById<Button>(Resource.Id.ButtonSaved);
			saved.SetCompoundDrawablesWithIntrinsicBounds(null, ContextCompat.GetDrawable(_context, Resource.Drawable.ic_star_button), null, null);

			return new FavoritePharmacyView(view, directions, call, saved)
			{
				PharmacyName = pharmacyName,
				PharmacyAddress = pharmacyAddress,
				PharmacySchedule = pharmacySchedule,
				PharmacyPhoneNumber = pharmacyPhoneNumber
			};
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			// OnCreateViewHolder creates only FavoritePharmacyView holders, so the cast yields
			// one.
			var myHolder = holder as FavoritePharmacyView;
			var currentPharmacy = _favoritePharmacies[position];

			myHolder.PharmacyName.Text = currentPharmacy.Name;
			myHolder.PharmacyAddress.Text = currentPharmacy.FullTownAddress;

			var schedule = myHolder.PharmacySchedule;

			// A null schedule hides the view with Gone so it takes no space. Otherwise Visible is
			// set explicitly, because a recycled holder may have been hidden for an earlier
			// pharmacy.
			if (currentPharmacy.ScheduleValue == null)
			{
				schedule.Visibility = ViewStates.Gone;
			}
			else
			{
				schedule.Visibility = ViewStates.Visible;

				schedule.SetSchedule(currentPharmacy,
				                     _context.Resources.GetString(Resource.String.ScheduleTranslation),
				                     _context.Resources.GetString(Resource.String.Monday),
				                     _context.Resources.GetString(Resource.String.Tuesday),
				                     _context.Resources.GetString(Resource.String.Wednesday),
				                     _context.Resources.GetString(Resource.String.Thursday),
				                     _context.Resources.GetString(Resource.String.Closed),
				                     _context.Resources.GetStringArray(Resource.Array.weekDays),
				                     _context.Resources.GetString(Resource.String.dailySchedule));
			}

			// A blank or whitespace-only number hides the number with Gone. The call button is
			// made Invisible, so it keeps its place and the other buttons do not shift.
			if (string.IsNullOrWhiteSpace(currentPharmacy.PhoneNumber))
			{
				myHolder.PharmacyPhoneNumber.Visibility = ViewStates.Gone;
				myHolder.Call.Visibility = ViewStates.Invisible;
			}
			else
			{
				myHolder.PharmacyPhoneNumber.Visibility = ViewStates.Visible;
				myHolder.Call.Visibility = ViewStates.Visible;
				myHolder.PharmacyPhoneNumber.Text = currentPharmacy.PhoneNumber;

				// A recycled holder is bound again for another pharmacy, so each bind replaces the
				// handler of the previous one.
				myHolder.Call.Click -= myHolder.CallClick;
				myHolder.Call.Click += myHolder.CallClick = (c, d) =>
				{
					GAService.GetGASInstance().TrackAppEvent(GAEventCategory.PharmacysPhoneNumberClick,
					                                         "From favorites");

					// ActionDial opens the dialer with the number filled in but does not place the
					// call. The number is read from the TextView when the button is tapped.
					var callIntent = new Intent(Intent.ActionDial);
					callIntent.SetData(Uri.Parse("tel:" + myHolder.PharmacyPhoneNumber.Text));

					_context.StartActivity(callIntent);
				};
			}

			myHolder.Directions.Click -= myHolder.DirectionsClick;
			// The lambda captures the pharmacy from this bind and opens the directions URL built
			// from its location with ActionView.
			myHolder.Directions.Click += myHolder.DirectionsClick = (c, d) =>
			{
				LatLng location = currentPharmacy.Location;
				_context.StartActivity(new Intent(Intent.ActionView, Uri.Parse($"{AndroidUrlBuilder.DirectionsURL(location)}")));
				GAService.GetGASInstance().TrackAppEvent(GAEventCategory.GoogleDirections, "Favorite Pharmacies");
			};

			myHolder.Saved.Click -= myHolder.SavedClick;
			myHolder.Saved.Click += myHolder.SavedClick = delegate
			{
				// Tapping the star asks whether to remove the pharmacy, and the attempt is tracked
				// before the dialog appears.
				GAService.GetGASInstance().TrackAppEvent(GAEventCategory.AttemptToDeletePharmacy,
				                                         currentPharmacy.Name);

				try
				{
					var removeDialog = new AlertDialog.Builder(_context);
					removeDialog.SetIconAttribute(Android.Resource.Attribute.AlertDialogIcon);
					removeDialog.SetTitle(Resource.String.notify);
					removeDialog.SetMessage(Resource.String.notifyRemovePharmacyFromFavorites);

					// Cancel does nothing beyond closing the dialog.
					removeDialog.SetNegativeButton(
						_context.Resources.GetString(Resource.String.cancel), delegate {});

					// OK runs asynchronously after the dialog, so the list may have changed since
					// this row was bound.
					removeDialog.SetPositiveButton("OK",
					                                 async delegate
					                                 {
						                                 // The index is looked up by Equals when OK is
						                                 // tapped, not taken from the bind position, which
						                                 // can be stale after earlier removals.
						                                 var index = _favoritePharmacies.FindIndex(p => p.Equals(currentPharmacy));
						                                 var pref =
							                                 Android.App.Application.Context.GetSharedPreferences(
								                                 "restoreState", FileCreationMode.Private);
						
						                                 // Removal goes ahead only after the server request
						                                 // succeeds. Offline or on failure, the local list
						                                 // and the saved preferences stay unchanged, and
						                                 // the user is told.
						                                 if (_context.IsOnline())
						                                 {
							                                 try
							                                 {
								                                 var url = VelrevelUrlBuilder.RemoveFavoritePharmacy(_favoritePharmacies[index].SN);
								                                 await AndroidUrlBuilder.FetchWebRequestAsync(_context, url, pref.GetUserId());
							                                 }
							                                 catch (System.Exception ex)
							                                 {
								                                 GAService.GetGASInstance().TrackAppException($"Removing Pharmacy {_favoritePharmacies[index].SN}",
								                                                                              ex);
								                                 Toast.MakeText(_context, Resource.String.no_internet, ToastLength.Short).Show();
								                                 return;
							                                 }
						                                 }
						                                 else
						                                 {
							                                 Toast.MakeText(_context, Resource.String.no_internet, ToastLength.Short).Show();
							                                 return;
						                                 }
						
						                                 // Once the remove request has succeeded, the local
						                                 // list and the preferences are updated together. The
						                                 // whole remaining list is serialized to JSON under
						                                 // favoritePharmacies in the restoreState
						                                 // preferences, replacing the old value. Apply writes
						                                 // in the background.
						                                 var prefEditor = pref.Edit();
						
						                                 _favoritePharmacies.RemoveAt(index);
						                                 prefEditor.PutString("favoritePharmacies", JsonConvert.SerializeObject(_favoritePharmacies));
						                                 prefEditor.Apply();
						
						                                 // Reports only this row as removed, so the rows
						                                 // after it shift up by one without a full rebind.
						                                 NotifyItemRemoved(index);

														 GAService.GetGASInstance().TrackAppEvent(GAEventCategory.DeletePharmacy,
																								  currentPharmacy.Name);
					                                 });
					removeDialog.Show();
				}
				catch (System.Exception ex)
				{
					// Failures while building or showing the dialog are logged and otherwise
					// ignored, and no row changes.
					GAService.GetGASInstance().TrackAppException("savePharmacyDialog", ex);
				}
			};
		}

		public override int ItemCount
		{
			get { return _favoritePharmacies.Count; }
		}

		#endregion

		#region Adapter Delegate Methods

		/// <summary>
		/// The layout id serves as the only view type.
		/// </summary>
		public override int GetItemViewType(int position)
		{
			return Resource.Layout.holder_favorite_pharmacy;
		}

		#endregion
	}
}
