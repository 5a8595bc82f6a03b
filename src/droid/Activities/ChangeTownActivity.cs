/*
 * Lets the user pick a town from a list downloaded once when the screen opens. OnCreate shows the
 * progress overlay, loads the towns, hides the overlay and only then creates the adapter. Typing
 * filters the loaded list locally by case-insensitive prefix, and an empty query shows the full
 * list again. Picking a town copies it into a new region, saves it and returns the changed result
 * to the caller with no further request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Velrevel.droid.Classes;
using Velrevel.droid.Classes.Adapters;
using Velrevel.shared;
using Velrevel.shared.Classes;
using Android.Content;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ChangeTownActivity : ChangeLocationActivity
    {
        /// <summary>
        /// Looked up in OnCreate; ProgressBarVisibility relies on it being set.
        /// </summary>
        private RelativeLayout _progressBar;
        private List<Region> _ukrTowns = new List<Region>();
        private AreasTownsRecyclerAdapter _locationSuggestionsAdapter;

        /// <summary>
        /// Both branches post to the UI thread, so the property can be set from any thread. The
        /// getter reads the view directly.
        /// </summary>
        public bool ProgressBarVisibility
        {
            get { return _progressBar.Visibility == ViewStates.Visible; }
            set
            {
                if (value)
                {
                    RunOnUiThread(() => {
                    try
                    {
                        // NotTouchable makes the window ignore touches while the overlay is shown,
                        // so the list cannot be used during loading; the false branch clears the
                        // flag.
                        Window.SetFlags(WindowManagerFlags.NotTouchable, WindowManagerFlags.NotTouchable);
                        _progressBar.Visibility = ViewStates.Visible;
                    }
                    catch (System.Exception ex)
                    {
                        GAService.GetGASInstance().TrackAppException("RunOnUiThread ProgressBarVisibility true", ex);
                        return;
                    }
                    });
                }
                else
                {
                    RunOnUiThread(() => {
                    try
                    {
                        Window.ClearFlags(WindowManagerFlags.NotTouchable);
                        _progressBar.Visibility = ViewStates.Gone;
                    }
                    catch (System.Exception ex)
                    {
                        GAService.GetGASInstance().TrackAppException("RunOnUiThread ProgressBarVisibility false", ex);
                        return;
                    }
                    });
                }
            }
        }

        /// <summary>
        /// This is async void, so the rest of the setup resumes after the download. The adapter
        /// stays unset until the towns have arrived.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //GA START
            GAService.GetGASInstance().TrackAppPage("Change Town");
            //GA END

            SetUpToolbar(Resource.String.StringChooseRegionTitle);
            _progressBar = FindViewById<RelativeLayout>(Resource.Id.progressBar);

            _infoText.Text = Resources.GetString(Resource.String.StringLocationTownHelper);

            ProgressBarVisibility = true;
            _ukrTowns = await GetUkraineTownsAsync();
            ProgressBarVisibility = false;

            _locationSuggestionsAdapter = new AreasTownsRecyclerAdapter(_ukrTowns);
            _locationSuggestionsAdapter.ItemClick += LocationSuggestionsAdapter_ItemClick;
            _locationSuggestionsRecyclerView.SetAdapter(_locationSuggestionsAdapter);
        }

        private void LocationSuggestionsAdapter_ItemClick(object sender, Region locationSuggestion)
        {
            // Synchronous: saving and returning happen with no network request.
            MakeSuggestionARegionAndSave(locationSuggestion);
            SetRegionChangedResult();
            OnBackPressed();
        }

        private void MakeSuggestionARegionAndSave(Region locationSuggestion)
        {
            var region = new Region();
            // Copies everything except the precise location, so the new region's precise location
            // stays at its default.
            locationSuggestion.CopyAllButPreciseLocationTo(region);
            SaveAndReset(region);
        }

        protected override void ChangeLocation_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A missing event or text is reported to analytics and otherwise ignored.
            if (e?.Text == null)
            {
                GAService.GetGASInstance().TrackAppException("Is null", new Exception("TChangeLocation_TextChanged Text"));
                return;
            }

            _query = e.Text.ToString();

            // Clearing the box restores the full town list rather than an empty one.
            if (_query.Length < 1)
            {
                EmptyLocations();

                return;
            }

            List<Region> regions = new List<Region>();
            try
            {
                // Prefix match that ignores case: "od" matches "Odesa" and "ODESA" but not "Nova
                // Odesa". If filtering throws, the exception is logged and the displayed list is
                // left as it was.
                regions = _ukrTowns.Where(item => item.TownName.StartsWith(_query, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            catch (System.Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("TChangeLocation_TextChanged Update", ex);
                return;
            }

            RunOnUiThread(() => {
            try
            {
                _locationSuggestionsAdapter.LoadData(regions);
                _locationSuggestionsRecyclerView.GetRecycledViewPool().Clear();
                _locationSuggestionsAdapter.NotifyDataSetChanged();
            }
            catch (System.Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("RunOnUiThread TChangeLocation_TextChanged", ex);
                return;
            }
            });
        }

        private void EmptyLocations()
        {
            RunOnUiThread(() => {
            try
            {
                _locationSuggestionsAdapter.LoadData(_ukrTowns);
                _locationSuggestionsRecyclerView.GetRecycledViewPool().Clear();
                _locationSuggestionsAdapter.NotifyDataSetChanged();
            }
            catch (System.Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("RunOnUiThread EmptyLocations", ex);
                return;
            }
            });
        }

        /// <summary>
        /// Never returns null. Offline, it shows the no-internet dialog and returns an empty list;
        /// a failed fetch or parse is logged and also yields an empty list.
        /// </summary>
        private async Task<List<Region>> GetUkraineTownsAsync()
        {
            var towns = new List<Region>();
            if (this.IsOnline())
            {
                try
                {
                    var url = VelrevelUrlBuilder.UkraineTowns();
                    var json = await AndroidUrlBuilder.FetchWebRequestAsync(this, url);
                    towns = JsonTo.JsonToTowns(json);
                }
                catch (Exception ex)
                {
                    //GA START
                    GAService.GetGASInstance().TrackAppException("UkrTowns getting", ex);
                    //GA END
                }
            }
            else
            {
                this.ShowNoInternetDialog();
            }

            return towns;
        }
    }
}
