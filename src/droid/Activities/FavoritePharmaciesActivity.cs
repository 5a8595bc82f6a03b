/*
 * Shows the user's favorite pharmacies in a list. The list is fetched from the server when online,
 * and otherwise read from a copy cached under "favoritePharmacies" in the "restoreState" shared
 * preferences. Each successful fetch overwrites that cache, so the offline path shows the list
 * that was last fetched. When the list has no items, the empty view's message is shown in its
 * place.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Velrevel.droid.Classes;
using Velrevel.droid.Classes.Adapters;
using Velrevel.droid.Classes.Views;
using Velrevel.shared;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class FavoritePharmaciesActivity : ProgressBarTActivity
    {
        /// <summary>
        /// OnCreate is async void, so the layout, toolbar and empty view are set up before the
        /// first await, and the adapter is attached only once a list has been obtained.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_favorite_pharmacies);
            GAService.GetGASInstance().TrackAppPage("Favorite Pharmacies");
            SetUpToolbar(Resource.String.favorite_pharmacies);
            _progressBar = FindViewById<RelativeLayout>(Resource.Id.includedProgressBar1);

            var favoritePharmaciesRecyclerView = FindViewById<EmptyRecyclerView>(Resource.Id.favoritePharmaciesRecyclerView);
            favoritePharmaciesRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            favoritePharmaciesRecyclerView.AddItemDecoration(new SimpleDividerItemDecoration(this));
            TextView emptyView = FindViewById<TextView>(Resource.Id.emptyListView);
            emptyView.Text = Resources.GetString(Resource.String.your_pharmacies_list_is_empty);
            favoritePharmaciesRecyclerView.SetEmptyView(emptyView);

            var pref = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            List<Pharmacy> favoritePharmaciesList;
            if (this.IsOnline())
            {
                try
                {
                    ProgressBarVisibility = true;
                    var urlGetFavoritePharmacies = VelrevelUrlBuilder.GetFavoritePharmacies();
                    // The stored user id is sent with the request, and string.Empty is passed as
                    // is as the second argument of JsonToPharmaciesList.
                    favoritePharmaciesList = JsonTo.JsonToPharmaciesList(await AndroidUrlBuilder.FetchWebRequestAsync(this, urlGetFavoritePharmacies, pref.GetUserId()), string.Empty);

                    var editor = pref.Edit();
                    editor.PutString("favoritePharmacies", JsonConvert.SerializeObject(favoritePharmaciesList));
                    editor.Apply();
                }
                catch (Exception ex)
                {
                    // A failure in fetching, parsing or caching falls back to the cached JSON.
                    // With nothing cached, the default is a serialized empty list, so the adapter
                    // gets an empty list and the empty view shows.
                    favoritePharmaciesList = JsonConvert.DeserializeObject<List<Pharmacy>>(pref.GetString("favoritePharmacies", JsonConvert.SerializeObject(new List<Pharmacy>())));
                    GAService.GetGASInstance().TrackAppException("GetFavoritePharmacies Activity", ex);
                }
            }
            else
            {
                // Offline, the cached list is shown and the no-connection sync dialog is also
                // raised.
                favoritePharmaciesList = JsonConvert.DeserializeObject<List<Pharmacy>>(pref.GetString("favoritePharmacies", JsonConvert.SerializeObject(new List<Pharmacy>())));

                this.ShowNoInternetSyncDialog();
            }

            var pharmaciesRecyclerAdapter = new FavoritePharmaciesRecyclerAdapter(this, favoritePharmaciesList);
            RunOnUiThread(() =>
            {
                try
                {
                    favoritePharmaciesRecyclerView.SetAdapter(pharmaciesRecyclerAdapter);
                }
                catch (Exception ex)
                {
                    GAService.GetGASInstance().TrackAppException("SetAdapter FavoritePharmacies", ex);
                }
            });

            // Reached on both the online and the offline path, so the progress bar is hidden even
            // after a fetch failed and the cache was used.
            ProgressBarVisibility = false;
        }
    }
}
