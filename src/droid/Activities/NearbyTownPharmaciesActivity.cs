/*
 * Hosts a PharmaciesFragment for a nearby town, fed with medicine, dosage, region and town data
 * that arrive as intent extras. OnCreate awaits ChangeAddressActivity.GetRegionInfoAsync with the
 * town's location before adding the fragment. FragmentsAreReady hands the stored values to the
 * fragment once any map it owns has rendered. A settings screen returns a map type that is then
 * applied to that map.
 */
using System;

using Newtonsoft.Json;

using Android.OS;
using Android.Views;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;

using Velrevel.shared;
using Velrevel.droid.Classes;
using Velrevel.droid.Fragments;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class NearbyTownPharmaciesActivity : ProgressBarTActivity, IGooglePlayServicesChecker, IPharmaciesFragmentContainer
    {
        protected FrameLayout _fragmentContainer;
        string _medicineHeader;
        string _dosageTitle;
        int _dosagesCount;
        /// <summary>
        /// Region and town info come as JSON extras; a blank extra leaves the field null.
        /// </summary>
        Region _region;
        NearbyTownInfo _nearbyTownInfo;

        public PharmaciesFragment PharmaciesFragment { get; private set; }
        
        public bool GooglePlayServicesAreInstalled { get; private set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.NearbyTownPharmacies);
            GAService.GetGASInstance().TrackAppPage("NearbyTownPharmacies");
            SetUpToolbar(Resource.String.pharmacies);
            _progressBar = FindViewById<RelativeLayout>(Resource.Id.progressBar);
            _fragmentContainer = FindViewById<FrameLayout>(Resource.Id.fragmentContainer);
            // A missing Play Services install only shows a dialog; loading continues, and the
            // result stays readable through the interface property.
            if (!(GooglePlayServicesAreInstalled = TExtensions.AreGooglePlayServicesInstalled(this)))
            {
                TExtensions.ShowGooglePlayServicesIsntInstalledDialog(this);
            }
            // The spinner stays visible until FragmentsAreReady hides it.
            ProgressBarVisibility = true;
            _medicineHeader = Intent.Extras.GetString("MedicineHeader");
            _dosageTitle = Intent.Extras.GetString("DosageTitle");
            _dosagesCount = Intent.Extras.GetInt("DosagesCount");
            string json = Intent.Extras.GetString("Region");
            if (!string.IsNullOrWhiteSpace(json))
            {
                _region = JsonConvert.DeserializeObject<Region>(json);
            }
            json = Intent.Extras.GetString("NearbyTownInfo");
            if (!string.IsNullOrWhiteSpace(json))
            {
                _nearbyTownInfo = JsonConvert.DeserializeObject<NearbyTownInfo>(json);
            }
            // The fragment is created only after this await; PharmaciesFragment, which
            // FragmentsAreReady dereferences, is assigned in the same statement that adds it.
            await ChangeAddressActivity.GetRegionInfoAsync(this, _nearbyTownInfo.Location, _region);
            // CommitAllowingStateLoss lets the transaction go through even if the activity state
            // was saved during the await, where Commit would throw.
            SupportFragmentManager.BeginTransaction().Add(Resource.Id.fragmentContainer,
                                                          PharmaciesFragment = new PharmaciesFragment()).CommitAllowingStateLoss();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.Settings)
            {
                // Request code 1 is what OnActivityResult matches in order to read the chosen
                // "mapType".
                StartActivityForResult(new Intent(this, typeof(UserProfileActivity)), 1);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok && requestCode == 1)
            {
                // The map style is applied only once the fragment and its map exist and the map
                // has loaded; an earlier result is ignored.
                if (PharmaciesFragment?.PharmaciesMapFragment?.GoogleMap != null &&
                    PharmaciesFragment.PharmaciesMapFragment.GoogleMapHasLoaded)
                {
                    // An unknown or missing value matches no case and leaves the map type
                    // unchanged.
                    switch (data.GetStringExtra("mapType"))
                    {
                        case "MapTypeNormal":
                            RunOnUiThread(() => PharmaciesFragment.PharmaciesMapFragment.GoogleMap.MapType = Android.Gms.Maps.GoogleMap.MapTypeNormal);
                            break;

                        case "MapTypeSatellite":
                            RunOnUiThread(() => PharmaciesFragment.PharmaciesMapFragment.GoogleMap.MapType = Android.Gms.Maps.GoogleMap.MapTypeSatellite);
                            break;

                        case "MapTypeHybrid":
                            RunOnUiThread(() => PharmaciesFragment.PharmaciesMapFragment.GoogleMap.MapType = Android.Gms.Maps.GoogleMap.MapTypeHybrid);
                            break;

                        case "MapTypeTerrain":
                            RunOnUiThread(() => PharmaciesFragment.PharmaciesMapFragment.GoogleMap.MapType = Android.Gms.Maps.GoogleMap.MapTypeTerrain);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A map-ready event goes through the same readiness check as the fragment.
        /// </summary>
        public void OnMapIsReady(object sender, EventArgs e)
        {
            FragmentsAreReady();
        }

        public void FragmentsAreReady()
        {
            // Data is shown when there is no map fragment to wait for or its map has rendered;
            // otherwise a later call, such as OnMapIsReady, shows it.
            if (PharmaciesFragment.PharmaciesMapFragment == null || PharmaciesFragment.PharmaciesMapFragment.RenderedMap)
            {
                PharmaciesFragment.ParseAndDisplay(_medicineHeader, _dosageTitle, _dosagesCount,
                                                   _region, _nearbyTownInfo.TownName, _nearbyTownInfo.PharmaciesAndRests);
                ProgressBarVisibility = false;
            }
        }
    }
}
