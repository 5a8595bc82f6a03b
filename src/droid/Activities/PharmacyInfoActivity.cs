/*
 * Shows one pharmacy and the rests found in it, all read from JSON intent extras, and lets the
 * user call, get directions, share, toggle the pharmacy as a favourite and reserve rests. A tap on
 * a list row indexes _rests by its position, so the adapter rows and that list share one order.
 * Reserving reads the cart from the "restoreState" preferences, changes this pharmacy's reserve
 * and saves the cart back at once. The favourite toggle reads the "favoritePharmacies" JSON list
 * from the same preferences, asks the server first and rewrites the list only after the request
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Support.V7.Widget;

using Velrevel.shared;
using Velrevel.droid.Classes;
using Velrevel.droid.Classes.Adapters;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Activities
{
    /// <summary>
    /// One pharmacy of the pharmacies screen with the rests found in it. A tap on a rest that can
    /// be reserved puts it in the cart.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PharmacyInfoActivity : CartProfileProgressBarTActivity
    {
        /// <summary>
        /// List.Contains and List.Remove compare by Equals, and each favourites load deserializes
        /// new Pharmacy objects, so matches rest on Pharmacy's equality rather than on this
        /// instance.
        /// </summary>
        private Pharmacy _pharmacy;
        /// <summary>
        /// Rows of the rests list are built from this list in order, so a click position is a
        /// direct index into it.
        /// </summary>
        private List<Rest> _rests;
        private Button _favoriteButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PharmacyInfo);
            GAService.GetGASInstance().TrackAppPage("Pharmacy Info");
            SetUpToolbar();
            _progressBar = FindViewById<RelativeLayout>(Resource.Id.progressBar);

            // All three extras are read without a check, so the screen that opens this one must
            // pass each of them as JSON.
            _pharmacy = JsonConvert.DeserializeObject<Pharmacy>(Intent.GetStringExtra("pharmacy"));
            _rests = JsonConvert.DeserializeObject<List<Rest>>(Intent.GetStringExtra("rests"));
            var region = JsonConvert.DeserializeObject<Region>(Intent.GetStringExtra("region"));

            FindViewById<TextView>(Resource.Id.pharmacyName).Text = _pharmacy.Name;
            FindViewById<TextView>(Resource.Id.pharmacyAddress).Text = _pharmacy.FullTownAddress;

            var distance = FindViewById<TextView>(Resource.Id.pharmacyDistance);
            // Distance needs the precise user location from the region; without it the field is
            // hidden.
            if (region.IsPrecisePlace)
            {
                distance.Text = region.PreciseLocation.DistanceTo(_pharmacy.Location).DistanceStringRepresentation(GetString(Resource.String.kilometers), GetString(Resource.String.meters));
            }
            else
            {
                distance.Visibility = ViewStates.Gone;
            }

            var schedule = FindViewById<TextView>(Resource.Id.pharmacySchedule);
            // Without a schedule the line is hidden; otherwise SetSchedule gets the localized
            // phrases and the day-name array as arguments.
            if (_pharmacy.ScheduleValue == null)
            {
                schedule.Visibility = ViewStates.Gone;
            }
            else
            {
                schedule.SetSchedule(_pharmacy, GetString(Resource.String.pharmacy_schedule_work_day_24h_title), GetString(Resource.String.day_off),
                                     GetString(Resource.String.opened_now), GetString(Resource.String.closed_at), GetString(Resource.String.opens_at),
                                     GetString(Resource.String.at_time), Resources.GetStringArray(Resource.Array.days_accusative_array), GetString(Resource.String.tomorrow));
            }

            var phoneButton = FindViewById<Button>(Resource.Id.pharmacyPhoneButton);
            phoneButton.Text = _pharmacy.PhoneNumber;
            // The number is set first, but the button is hidden when the number is empty or blank,
            // so the dial handler never runs without a number.
            if (string.IsNullOrWhiteSpace(_pharmacy.PhoneNumber))
            {
                phoneButton.Visibility = ViewStates.Gone;
            }
            phoneButton.Click += (c, d) =>
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.PharmacysPhoneNumberClick, "From pharmacy info");
                // ActionDial only opens the dialer and does not place the call.
                StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + _pharmacy.PhoneNumber)));
            };

            FindViewById<Button>(Resource.Id.pharmacyDirectionsButton).Click += (c, d) =>
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.GoogleDirections, "Pharmacy Info");
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(AndroidUrlBuilder.DirectionsURL(_pharmacy.Location))));
            };

            FindViewById<Button>(Resource.Id.pharmacyShareButton).Click += (c, d) =>
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.SharePharmacyInfo, _pharmacy.Name);
                // The shared text is name, address, phone and directions URL, one per line; a
                // blank phone number still leaves its own line.
                StartActivity(new Intent(Intent.ActionSend).SetType("text/plain").PutExtra(Intent.ExtraText,
                    string.Join("\n", (string)_pharmacy.Name, _pharmacy.FullTownAddress, _pharmacy.PhoneNumber, AndroidUrlBuilder.DirectionsURL(_pharmacy.Location))));
            };

            _favoriteButton = FindViewById<Button>(Resource.Id.pharmacyFavoriteButton);
            _favoriteButton.Click += FavoriteButton_Click;
            ShowFavoriteState(LoadFavoritePharmacies().Contains(_pharmacy));

            var restsRecyclerView = FindViewById<RecyclerView>(Resource.Id.restsRecyclerView);
            restsRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            // One text row per rest: its name and the price it is sold or reserved for.
            var buy = GetString(Resource.String.buy);
            var unknownPrice = GetString(Resource.String.unknown_price_list);
            // Reservable rows show the reserve price and the buy text, and other rows show the
            // ordinary price or the unknown-price text; for example, a rest with ReserveQuantity 0
            // falls through to its ordinary price even when its reserve price is known.
            var restsAdapter = new DefaultRecyclerAdapter(_rests.Select(r => r.PharmacyGood.Name + " — " +
                (CanBeReserved(r) ? r.ReservePrice.ToString() + " · " + buy : r.Price.IsUnknown ? unknownPrice : r.Price.ToString())).ToList());
            restsAdapter.ItemClick += RestsAdapter_ItemClick;
            restsRecyclerView.SetAdapter(restsAdapter);
        }

        /// <summary>
        /// The same test as the Buy button of the pharmacies list: a known reserve price and at
        /// least one unit.
        /// </summary>
        private static bool CanBeReserved(Rest rest)
        {
            // A known reserve price alone is not enough: with ReserveQuantity 0 the rest shows its
            // plain price, and taps on it do nothing.
            return !rest.ReservePrice.IsUnknown && rest.ReserveQuantity >= 1;
        }

        /// <summary>
        /// Adds one unit of the rest to this pharmacy's reserve in the cart, up to the quantity
        /// the pharmacy can reserve.
        /// </summary>
        private void RestsAdapter_ItemClick(object sender, int position)
        {
            var rest = _rests[position];
            // Rows that cannot be reserved ignore taps, so nothing is tracked or saved for them.
            if (!CanBeReserved(rest))
            {
                return;
            }

            //GA START
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.Buy, rest.PharmacyGood.Name);
            //GA END

            var pref = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            // The cart is looked up by pharmacy; when GetReserve finds nothing, a reserve with a
            // new Guid is added so the product below has somewhere to go.
            var cart = pref.GetCart();
            var reserve = cart.GetReserve(_pharmacy);
            if (reserve == null)
            {
                cart.Add(reserve = new Reserve { Id = Guid.NewGuid(), Pharmacy = _pharmacy });
            }
            // Products are merged by PharmacyGood, so repeated taps on one rest raise a quantity
            // instead of adding rows.
            var boughtProduct = reserve.BoughtProducts.Find(p => p.PharmacyGood.Equals(rest.PharmacyGood));
            if (boughtProduct == null)
            {
                // Economy is the saving per unit against the ordinary price: a price of 120 and a
                // reserve price of 95 store 25. MaxQuantity keeps the pharmacy's ReserveQuantity
                // as the ceiling for later taps.
                reserve.BoughtProducts.Add(new BoughtProduct
                {
                    PharmacyGood = rest.PharmacyGood,
                    ReservePrice = rest.ReservePrice.Value,
                    Economy = rest.Price.Value - rest.ReservePrice.Value,
                    Quantity = 1,
                    MaxQuantity = rest.ReserveQuantity
                });
            }
            else if (boughtProduct.Quantity < boughtProduct.MaxQuantity)
            {
                boughtProduct.Quantity++;
            }

            // The cart is saved after every reservable tap, including taps at the ceiling.
            SaveCart(cart);
        }

        /// <summary>
        /// An absent key yields the serialized empty list, so this returns an empty list when
        /// nothing was saved.
        /// </summary>
        private List<Pharmacy> LoadFavoritePharmacies()
        {
            return JsonConvert.DeserializeObject<List<Pharmacy>>(Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private)
                .GetString("favoritePharmacies", JsonConvert.SerializeObject(new List<Pharmacy>())));
        }

        private void ShowFavoriteState(bool isFavorite)
        {
            _favoriteButton.Text = GetString(isFavorite ? Resource.String.remove_from_favorites : Resource.String.add_to_favorites);
        }

        /// <summary>
        /// As in the favourites list, the saved list changes only after the server has taken the
        /// change; offline or on failure nothing changes.
        /// </summary>
        private async void FavoriteButton_Click(object sender, EventArgs e)
        {
            var pref = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            // The current state comes from storage at tap time, not from the button label, so the
            // request matches what is saved.
            var favoritePharmacies = LoadFavoritePharmacies();
            var isFavorite = favoritePharmacies.Contains(_pharmacy);
            // When offline, the dialog shows and the method ends before the progress overlay
            // appears.
            if (!this.IsOnline())
            {
                this.ShowNoInternetDialog();
                return;
            }
            try
            {
                ProgressBarVisibility = true;
                // The request reverses the current state, removing when the pharmacy is a
                // favourite and adding otherwise, keyed by SN.
                var url = isFavorite ? VelrevelUrlBuilder.RemoveFavoritePharmacy(_pharmacy.SN) : VelrevelUrlBuilder.AddFavoritePharmacy(_pharmacy.SN);
                await AndroidUrlBuilder.FetchWebRequestAsync(this, url, pref.GetUserId());
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException($"Favorite pharmacy {_pharmacy.SN}", ex);
                // On failure the finally block still hides the overlay, and this return leaves the
                // saved list and the label as they were.
                return;
            }
            finally
            {
                ProgressBarVisibility = false;
            }

            // The list is changed only after the request returned without throwing.
            if (isFavorite)
            {
                favoritePharmacies.Remove(_pharmacy);
            }
            else
            {
                favoritePharmacies.Add(_pharmacy);
            }
            var editor = pref.Edit();
            editor.PutString("favoritePharmacies", JsonConvert.SerializeObject(favoritePharmacies));
            editor.Apply();
            ShowFavoriteState(!isFavorite);

            // The event names the action just done, which is the opposite of the state before the
            // tap.
            GAService.GetGASInstance().TrackAppEvent(isFavorite ? GAEventCategory.DeletePharmacy : GAEventCategory.SavePharmacy, _pharmacy.Name);
        }
    }
}
