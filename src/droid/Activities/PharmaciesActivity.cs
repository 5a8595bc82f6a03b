using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

using Velrevel.shared;
using Velrevel.droid.Classes;
using Velrevel.droid.Fragments;
using Velrevel.shared.Classes;
using static Velrevel.shared.Enums;

namespace Velrevel.droid.Activities
{
    /// <summary>
    /// Pharmacies that hold a medicine, a dosage or a query, on the map and in the list of
    /// PharmaciesFragment, around the user's location or the saved region.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PharmaciesActivity : BaseActivity, IGooglePlayServicesChecker, IPharmaciesFragmentContainer
    {
        public PharmaciesFragment PharmaciesFragment { get; private set; }

        public bool GooglePlayServicesAreInstalled { get; private set; }

        public bool ReceivedLocation { get; private set; }

        public static void StartActivityForMedicine(Activity activity, MedicineItem medicineItem, List<Dosage> dosages)
        {
            activity.StartActivity(new Intent(activity, typeof(PharmaciesActivity))
                .PutExtra("SearchType", (int)SearchType.MedicineId)
                .PutExtra("MedicineHeader", medicineItem.MedicineName)
                .PutExtra("MedicineItem", JsonConvert.SerializeObject(medicineItem))
                .PutExtra("Dosages", JsonConvert.SerializeObject(dosages)));
        }

        #region Activity
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // BaseActivity's layout has a view with id "container" of its own; PharmaciesFragment
            // finds its children's container by that id in the whole window, so this layout has none.
            SetContentView(Resource.Layout.Pharmacies);
            GAService.GetGASInstance().TrackAppPage("Pharmacies");
            SetUpToolbar(_medicineHeader);
            _progressBar = FindViewById<RelativeLayout>(Resource.Id.progressBar);
            if (!(GooglePlayServicesAreInstalled = TExtensions.AreGooglePlayServicesInstalled(this)))
            {
                TExtensions.ShowGooglePlayServicesIsntInstalledDialog(this);
            }
            ProgressBarVisibility = true;

            var pref = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            PharmaciesFragment = new PharmaciesFragment { Region = Region.Load(pref) };
            // A location known now replaces the saved region before the first search.
            if (pref.GetBoolean("autoupdateLocation", true))
            {
                await GetRegionAsync();
            }
            SupportFragmentManager.BeginTransaction().Add(Resource.Id.frameLayoutFrontContainer, PharmaciesFragment).CommitAllowingStateLoss();
            SupportFragmentManager.ExecutePendingTransactions();

            // The map searches once it has rendered (PharmaciesActivityIsReady); the list at once.
            if (PharmaciesFragment.PharmaciesMapFragment == null)
            {
                await SearchIfNeeded();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The profile is opened for result too, so that its settings' result reaches this screen.
            if (item.ItemId == Resource.Id.profileBut)
            {
                StartActivityForResult(new Intent(this, typeof(UserProfileActivity)), 1);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Request code 1 comes from the town and address screens and from the profile (settings).
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode != Result.Ok || requestCode != 1)
            {
                return;
            }

            // As in NearbyTownPharmaciesActivity: only a loaded map takes the style, and an
            // unknown or missing value leaves it unchanged.
            var mapFragment = PharmaciesFragment.PharmaciesMapFragment;
            if (mapFragment?.GoogleMap != null && mapFragment.GoogleMapHasLoaded)
            {
                int? mapType = data.GetStringExtra("mapType") switch
                {
                    "MapTypeNormal" => GoogleMap.MapTypeNormal,
                    "MapTypeSatellite" => GoogleMap.MapTypeSatellite,
                    "MapTypeHybrid" => GoogleMap.MapTypeHybrid,
                    "MapTypeTerrain" => GoogleMap.MapTypeTerrain,
                    _ => null
                };
                if (mapType != null)
                {
                    mapFragment.GoogleMap.MapType = mapType.Value;
                }
            }

            // Both screens saved the new region; settings also reset it when auto-update was
            // turned on, so the location is looked up again.
            var autoUpdateNow = data.GetBooleanExtra("autoUpdateNow", false);
            if (data.GetBooleanExtra("regionHasChanged", false) || autoUpdateNow)
            {
                PharmaciesFragment.Region = Region.Load(Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private));
                if (autoUpdateNow)
                {
                    await GetRegionAsync();
                }
                await SearchIfNeeded();
            }
        }
        #endregion

        #region Location
        /// <summary>
        /// Takes the device's last known location, if any, and makes it the region: town, area
        /// and address from the server, saved as the region. Never throws; the fragments' timers
        /// call it from a worker thread.
        /// </summary>
        public async Task GetRegionAsync()
        {
            try
            {
                var locationManager = (LocationManager)GetSystemService(LocationService);
                var location = locationManager.GetLastKnownLocation(LocationManager.GpsProvider) ?? locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
                if (location == null || !this.IsOnline())
                {
                    return;
                }

                var latLng = new LatLng(location.Latitude, location.Longitude);
                string address = null;
                var region = JsonTo.JsonToRegion(await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.Address(latLng)), ref address);
                region.PreciseLocation = latLng;
                region.PreciseAddress = address;
                PharmaciesFragment.Region = region;
                ReceivedLocation = true;

                var edit = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).Edit();
                region.Save(edit);
                edit.Apply();

                PharmaciesFragment.PharmaciesMapFragment?.AddCurrentLocationMarker();
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("GetRegionAsync", ex);
            }
        }

        /// <summary>
        /// Called by the fragments after GetRegionAsync: a location that came in starts a new
        /// search around it.
        /// </summary>
        public void OnLocationReceived(EventArgs e)
        {
            if (ReceivedLocation)
            {
                RunOnUiThread(async () => await SearchIfNeeded());
            }
        }

        /// <summary>
        /// Handler of PharmaciesMapFragment.MapRendered.
        /// </summary>
        public async void PharmaciesActivityIsReady(object sender, EventArgs e)
        {
            await SearchIfNeeded();
        }
        #endregion

        #region Search
        /// <summary>
        /// Loads the pharmacies of the region's area (the rests are matched against them), then
        /// the rests, and hands both to PharmaciesFragment.
        /// </summary>
        public override async Task SearchAsync()
        {
            //GA START
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.PharmaciesSearch, _medicineHeader);
            //GA END

            if (!this.IsOnline())
            {
                this.ShowNoInternetDialog();
                return;
            }
            try
            {
                var region = PharmaciesFragment.Region;
                // No pharmacies are kept on the device, so the whole area is asked for each time;
                // with no region yet, all of them, so that the list offers towns to choose from.
                PharmaciesFragment.LocallySavePharmacies(string.IsNullOrEmpty(region.AreaId)
                    ? JsonTo.JsonToPharmaciesByAreaDictionary(await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.Pharmacies())).Values.SelectMany(p => p).ToList()
                    : JsonTo.JsonToPharmaciesList(await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.Pharmacies(region.AreaId, string.Empty)), region.AreaId));

                var jsonRests = await AndroidUrlBuilder.FetchWebRequestAsync(this, BuildUrl());
                PharmaciesFragment.ParseAndDisplay(_medicineHeader, _dosageTitle, _dosages.Count, region, region.TownName, region.PreciseAddress, jsonRests, ChooseDosageDialog);
            }
            catch (WebException wex)
            {
                this.ShowNoInternetDialog();
                GAService.GetGASInstance().TrackAppException($"Pharmacies {wex.Status}", wex);
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException($"Fetch pharmacies {_medicineHeader} {ex.Message}", ex);
            }
        }

        public override string BuildUrl()
        {
            var region = PharmaciesFragment.Region;
            switch (_searchType)
            {
                case SearchType.DosageId:
                    return VelrevelUrlBuilder.Rests(region, _dosageId);
                case SearchType.MedicineId:
                    return VelrevelUrlBuilder.Rests(region, (int)_searchType, _medicineItem.MedicineId);
                default:
                    return VelrevelUrlBuilder.Rests(region, (int)_searchType, _medicineHeader);
            }
        }
        #endregion
    }
}
