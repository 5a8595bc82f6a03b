/*
 * Displays analogues of a medicine. On creation it records the page view and sets the toolbar
 * title. It then either adds a new AnaloguesFragment to the container or, after recreation, takes
 * back the one the fragment manager restored, and calls SearchIfNeeded. SearchAsync builds the
 * request URL from the search type, fetches JSON only when the device is online, and passes the
 * result with the medicine header to the fragment for display. Network failures show the
 * no-internet dialog; any other failure is reported to analytics and shown as a short toast.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Velrevel.droid.Classes;
using Velrevel.droid.Fragments;
using Velrevel.shared;
using static Velrevel.shared.Enums;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class AnaloguesActivity : BaseActivity
    {
        private AnaloguesFragment _analoguesFragment;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            GAService.GetGASInstance().TrackAppPage("Analogues");
            SetUpToolbar(Resource.String.analogues);
            // A recreated activity gets its fragment back from the saved state.
            if (savedInstanceState == null)
                SupportFragmentManager.BeginTransaction().Add(Resource.Id.container, _analoguesFragment = new AnaloguesFragment()).CommitAllowingStateLoss();
            else
                _analoguesFragment = (AnaloguesFragment)SupportFragmentManager.FindFragmentById(Resource.Id.container);
			await SearchIfNeeded();
        }

        public override async Task SearchAsync()
        {
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.AnaloguesSearch, _medicineHeader);

            if (TExtensions.IsOnline(this))
            {
                try
                {
                    string builtUrl = BuildUrl();

                    System.Json.JsonValue jsonResult = null;
                    // BuildUrl returns an empty string for search types other than MedicineId and
                    // DosageId; then no request is made and the fragment still receives a null
                    // result to display.
                    if (!string.IsNullOrWhiteSpace(builtUrl))
                    {
                        jsonResult = await AndroidUrlBuilder.FetchWebRequestAsync(this, builtUrl, null);
                    }

                    _analoguesFragment.ParseAndDisplay(jsonResult, _medicineHeader);
                }
                catch (System.Net.WebException ex)
                {
                    // A WebException raised despite the online check is handled like being
                    // offline, and its status is added to the tracked exception name.
                    this.ShowNoInternetDialog();
                    GAService.GetGASInstance().TrackAppException("Analogues " + ex.Status.ToString(), ex);
                }
                catch (System.Exception ex)
                {
                    // Only the two URL-building search types add their id to the tracked
                    // exception; for any other type nothing is tracked, but the toast still
                    // appears.
                    switch (_searchType)
                    {
                        case SearchType.MedicineId:
                            GAService.GetGASInstance().TrackAppException("Fetch analogues " + this._medicineHeader + " " + this._medicineItem.MedicineId, ex);
                            break;
                        case SearchType.DosageId:
                            GAService.GetGASInstance().TrackAppException($"Fetch analogues {_medicineHeader} {_dosageId} {ex.Message}", ex);
                            break;
                    }
                    Toast.MakeText(this, Resource.String.loading_data_error, ToastLength.Short).Show();
                }
            }
            else
            {
                this.ShowNoInternetDialog();
            }
        }

        public override string BuildUrl()
        {
            switch (_searchType)
            {
                case SearchType.MedicineId:
                    return VelrevelUrlBuilder.Analogues(_medicineItem.MedicineId);
                case SearchType.DosageId:
                    return VelrevelUrlBuilder.Analogues(_dosageId);
                default:
                    return string.Empty;
            }
        }
    }
}
