/*
 * Offers address suggestions while the user types and turns a picked one into the saved region. A
 * text change of two or more characters restarts a one-shot timer, so a type-ahead request is sent
 * only after a pause in typing. Each request carries an increasing id, and only the reply matching
 * the latest id refills the list. Picking a suggestion fetches the remaining region details for
 * its coordinates, saves the region and returns the changed result to the caller.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Velrevel.droid.Classes;
using Velrevel.droid.Classes.Adapters;
using Velrevel.shared;
using Velrevel.shared.Classes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using Android.Gms.Maps.Model;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ChangeAddressActivity : ChangeLocationActivity
    {
        private readonly List<Region> _locationSuggestions = new List<Region>();
        /// <summary>
        /// One-shot debounce timer. Its Elapsed handler runs off the UI thread, which is why list
        /// updates go through RunOnUiThread.
        /// </summary>
        private Timer _addressTypeAheadTimer;
        /// <summary>
        /// Request counter. After a request is sent it holds that request's id plus one, and it is
        /// also advanced when the query gets too short.
        /// </summary>
        private int _addressTypeAheadTimerId = 0;
        private RegionsRecyclerAdapter _locationSuggestionsAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //GA START
            GAService.GetGASInstance().TrackAppPage("Change Address");
            //GA END

            SetUpToolbar(Resource.String.StringChooseAddressTitle);

            _infoText.Text = Resources.GetString(Resource.String.StringLocationAddressHelper);
            
            _locationSuggestionsAdapter = new RegionsRecyclerAdapter(_locationSuggestions);
            _locationSuggestionsAdapter.ItemClick += LocationSuggestionsAdapter_ItemClick;
            _locationSuggestionsRecyclerView.SetAdapter(_locationSuggestionsAdapter);

            // AutoReset false makes the timer fire once per Start; the delay comes from the
            // addressTypeAheadTimerTimeout integer resource.
            _addressTypeAheadTimer = new Timer(Resources.GetInteger(Resource.Integer.addressTypeAheadTimerTimeout)) {AutoReset = false};
            _addressTypeAheadTimer.Elapsed += AddressTypeAheadTimer_Elapsed;
        }

        protected override void ChangeLocation_TextChanged(object sender, TextChangedEventArgs e)
        {
            _query = e.Text.ToString();

            // Below two characters no request is sent, any pending one is cancelled, and the id
            // moves on so that a reply still on its way no longer counts as the latest.
            if (_query.Length < 2)
            {
                _addressTypeAheadTimer.Stop();
                _addressTypeAheadTimerId++;

                EmptyLocations();

                return;
            }

            // Stop then Start restarts the countdown, so each keystroke postpones the request
            // until typing pauses.
            _addressTypeAheadTimer.Stop();
            _addressTypeAheadTimer.Start();
        }

        private void EmptyLocations()
        {
            RunOnUiThread(() => {
            try
            {
                // The recycled view pool is cleared too, so item views cached for the old rows are
                // not reused.
                _locationSuggestionsAdapter.ClearData();
                _locationSuggestionsRecyclerView.GetRecycledViewPool().Clear();
                _locationSuggestionsAdapter.NotifyDataSetChanged();
            }
            catch (System.Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("RunOnUiThread ChangeLocation_TextChanged", ex);
                return;
            }
            });
        }
        private async void LocationSuggestionsAdapter_ItemClick(object sender, Region locationSuggestion)
        {
            // On failure the screen stays open, and the user can pick again.
            if (await MakeSuggestionARegionAndSaveAsync(locationSuggestion))
            {
                SetRegionChangedResult();
                OnBackPressed();
            }
        }

        private async Task<bool> MakeSuggestionARegionAndSaveAsync(Region locationSuggestion)
        {
            // The fresh Region keeps only the suggestion's precise location and address;
            // everything else is filled from the server for that location.
            var region = new Region
            {
                PreciseLocation = locationSuggestion.PreciseLocation,
                PreciseAddress = locationSuggestion.PreciseAddress
            };

            bool isSuccessful = await GetRegionInfoAsync(this, region.PreciseLocation, region);
            if (isSuccessful)
            {
                SaveAndReset(region);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Fills region in place and reports success. It returns false when offline, after showing
        /// the no-internet dialog, or when fetching or parsing throws. It returns true only once
        /// the server data has been copied in; the precise location and address already in region
        /// are kept.
        /// </summary>
        public static async Task<bool> GetRegionInfoAsync(Activity activity, LatLng latLng, Region region)
        {
            var isSuccessful = false;
            if (activity.IsOnline())
            {
                try
                {
                    var url = VelrevelUrlBuilder.Address(latLng);
                    var json = await AndroidUrlBuilder.FetchWebRequestAsync(activity, url);
                    JsonTo.JsonToRegion(json).CopyAllButPreciseLocationAndAddressTo(region);
                    isSuccessful = true;
                }
                catch (Exception ex)
                {
                    //GA START
                    GAService.GetGASInstance().TrackAppException("Getting Region ChangeLocationActivity", ex);
                    //GA END
                }
            }
            else
            {
                activity.ShowNoInternetDialog();
            }

            return isSuccessful;
        }

        private async void AddressTypeAheadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Takes the current id and advances the counter. For example, with the counter at
                // 5, this request is sent as 5 and the counter becomes 6. A reply echoing "5" then
                // passes the check below, unless a newer request has moved the counter on.
                int typeAheadId = _addressTypeAheadTimerId++;

                var url = VelrevelUrlBuilder.TypeAheadAddress(typeAheadId, _query);
                var json = await AndroidUrlBuilder.FetchWebRequestAsync(this, url);

                List<Region> regions;
                var receivedTextRequestId = JsonTo.JsonToAddresses(json, out regions);

                // Only the reply for the latest request id is shown; replies can arrive out of
                // order, and a stale one leaves the suggestions as they are.
                // We need this to check whether some of the requests returns newer result.
                // This widget does not receive requests sorted by the time of their sending.
                if ((_addressTypeAheadTimerId - 1).ToString() != receivedTextRequestId)
                {
                    return;
                }
                // The shared list is replaced as a whole, so an empty reply leaves no suggestions.
                _locationSuggestions.Clear();

                if (0 < regions.Count)
                {
                    foreach (var region in regions)
                    {
                        _locationSuggestions.Add(region);
                    }
                }

                RunOnUiThread(() => {
                try
                {
                    _locationSuggestionsAdapter.LoadData(_locationSuggestions);
                    _locationSuggestionsRecyclerView.GetRecycledViewPool().Clear();
                    _locationSuggestionsAdapter.NotifyDataSetChanged();
                }
                catch (System.Exception ex)
                {
                    GAService.GetGASInstance().TrackAppException("RunOnUiThread AddressTypeAheadTimer_Elapsed", ex);
                    return;
                }
                });
            }
            catch (Exception ex)
            {
                // A failed fetch or parse is only logged, and the suggestions stay as they were.
                GAService.GetGASInstance().TrackAppException("UpdateLocationSuggestions OnTimerElapsed AActivity", ex);
            }
        }
    }
}
