/*
 * Hosts a map and a list of pharmacies in one container and switches between them with a slide
 * animation. A caller first stores the region's pharmacies with LocallySavePharmacies, then passes
 * rests to ParseAndDisplay. ParseAndDisplay builds the full pharmacy set, a town set and
 * nearby-town info, and hands them only to the fragment that is current. The other fragment gets
 * its data on the first switch in ChangeFragment, tracked by _fragmentThatShowsPharmacies. Empty
 * results end in an alert dialog, and failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Velrevel.droid.Activities;
using Velrevel.droid.Classes;
using Xamarin.Facebook;
using Velrevel.shared;
using Velrevel.shared.Classes;
using Android.Support.Design.Widget;

namespace Velrevel.droid.Fragments
{
	public class PharmaciesFragment : Fragment
    {
        /// <summary>
        /// Starts empty and is replaced on each ParseAndDisplay. It is also serialized into the
        /// pharmacy details screen.
        /// </summary>
        public Region Region { get; set; } = new Region();
        /// <summary>
        /// The JSON overload of ParseAndDisplay hands this list to the parser, so it should be
        /// stored before that call.
        /// </summary>
        private List<Pharmacy> _pharmacies = new List<Pharmacy>();
        private string _medicineHeader;
        private string _dosageTitle;
        private string _userTown;
		private string _userAddress;
        private int _dosagesCount;
        /// <summary>
        /// Every pharmacy with its rests. It feeds the map and the rests lookup in
        /// ShowPharmacyInfo.
        /// </summary>
        private Dictionary<Pharmacy, List<Rest>> _pharmaciesAndRests = new Dictionary<Pharmacy, List<Rest>>();
        /// <summary>
        /// The second ParseAndDisplay overload makes this the very same dictionary as the full set.
        /// </summary>
        private Dictionary<Pharmacy, List<Rest>> _pharmaciesAndRestsOfTown = new Dictionary<Pharmacy, List<Rest>>();
        /// <summary>
        /// Forwarded unchanged to the list fragment's long Display form.
        /// </summary>
        private System.Action _chooseTheDosage;
        /// <summary>
        /// Null after the second overload, which makes ChangeFragment use the list's short form.
        /// </summary>
        private Dictionary<string, NearbyTownInfo> _nearbyTownNameToInfo;

        public PharmaciesMapFragment PharmaciesMapFragment { get; private set; }
        public PharmaciesListFragment PharmaciesListFragment { get; private set; }
        public Android.Support.V4.App.Fragment CurrentFragment { get; private set; }

        // 0 - Map, 1 - List, 2 - Both
        private int _fragmentThatShowsPharmacies;

        /// <summary>
        /// Only ever set to true here, when data arrives while the list is hidden. The first switch
        /// to the list then shows the town set rather than the full set.
        /// </summary>
        private bool _listNeedsToShowTown;

        public override View OnCreateView(Android.Views.LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            View view = inflater.Inflate(Resource.Layout.fragment_pharmacies, container, false);
            FragmentTransaction fragmentTransaction = Activity.SupportFragmentManager.BeginTransaction();
            // The host activity must implement IGooglePlayServicesChecker, or this cast throws.
            // Without Play services only the list is created.
            if (((IGooglePlayServicesChecker)Activity).GooglePlayServicesAreInstalled)
            {
                var sharedPreferences = Android.App.Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
                // A saved user choice wins over the experiment value, and both default to map.
                string viewType = sharedPreferences.Contains("pharmaciesViewType") ? sharedPreferences.GetString("pharmaciesViewType", "map") : sharedPreferences.GetString("ABTestPharmacyViewType", "map");

                if (viewType == "map")
                {
                    // In map mode the list is still added, but hidden, so both fragments exist and
                    // the map is current. In list mode the map is created only on the first
                    // switch.
                    fragmentTransaction.Add(Resource.Id.container, this.PharmaciesListFragment = new PharmaciesListFragment());
                    fragmentTransaction.Hide(PharmaciesListFragment);
                    fragmentTransaction.Add(Resource.Id.container, this.PharmaciesMapFragment = new PharmaciesMapFragment());
                    CurrentFragment = PharmaciesMapFragment;
                }
                else
                {
                    fragmentTransaction.Add(Resource.Id.container, this.PharmaciesListFragment = new PharmaciesListFragment());
                    CurrentFragment = PharmaciesListFragment;
                }
            }
            else
            {
                fragmentTransaction.Add(Resource.Id.container, this.PharmaciesListFragment = new PharmaciesListFragment());
                CurrentFragment = PharmaciesListFragment;
            }
            fragmentTransaction.CommitAllowingStateLoss();
            return view;
        }

        public void LocallySavePharmacies(List<Pharmacy> pharmacies)
        {
            _pharmacies = pharmacies;
            // An empty list shows the no-pharmacies-in-region dialog, and the list is kept either
            // way.
            if (_pharmacies.Count == 0)
            {
                NoPharmaciesFoundDialog();
            }
        }

        public void ParseAndDisplay(string medicineHeader, string dosageTitle, int dosagesCount, Region region, string userTown, string userAddress, JsonValue jsonRests, System.Action chooseTheDosage)
        {
            SaveValues(medicineHeader, dosageTitle, region, userTown, dosagesCount);
            _userAddress = userAddress;
            _chooseTheDosage = chooseTheDosage;

            // The action passed to the parser shows the no-pharmacies dialog for this medicine if
            // the parser invokes it.
            _pharmaciesAndRests = JsonTo.JsonRestsAndPharmaciesToDictionary(jsonRests, _pharmacies, Region, out _pharmaciesAndRestsOfTown, out _nearbyTownNameToInfo, new Action(() => NoPharmaciesDialog(_medicineHeader)));
            // Rebuilds the nearby towns by inserting them in ascending Distance order.
            _nearbyTownNameToInfo = _nearbyTownNameToInfo.OrderBy(i => i.Value.Distance).ToDictionary(kvp => kvp.Key, x => x.Value);

            // Only the current fragment is filled now. The map always gets the full set, while the
            // list gets the town set.
            if (PharmaciesMapFragment != null && CurrentFragment == PharmaciesMapFragment)
            {
                PharmaciesMapFragment.Display(_pharmaciesAndRests);
                _fragmentThatShowsPharmacies = 0;
            }
            if (PharmaciesListFragment != null)
            {
                if (CurrentFragment == PharmaciesListFragment)
                {
                    PharmaciesListFragment.Display(_medicineHeader, _dosageTitle, _dosagesCount, Region, _userTown, _userAddress, _pharmaciesAndRestsOfTown, _nearbyTownNameToInfo, _chooseTheDosage);
                    _fragmentThatShowsPharmacies = 1;
                }
                else
                {
                    _listNeedsToShowTown = true;
                }
            }
        }

        private void SaveValues(string medicineHeader, string dosageTitle, Region region, string userTown, int dosagesCount)
        {
            _medicineHeader = medicineHeader;
            _dosageTitle = dosageTitle;
            Region = region;
            _userTown = userTown;
            _dosagesCount = dosagesCount;
        }

        /// <summary>
        /// This overload has no nearby-town data, so the town set equals the full set and
        /// _nearbyTownNameToInfo is cleared, which makes the list use its short form.
        /// </summary>
        public void ParseAndDisplay(string medicineHeader, string dosageTitle, int dosagesCount, Region region, string userTown, Dictionary<Pharmacy, List<Rest>> pharmaciesAndRests)
        {
            SaveValues(medicineHeader, dosageTitle, region, userTown, dosagesCount);
            _nearbyTownNameToInfo = null;
            _pharmaciesAndRests = pharmaciesAndRests;
            _pharmaciesAndRestsOfTown = pharmaciesAndRests;

            if (PharmaciesMapFragment != null && CurrentFragment == PharmaciesMapFragment)
            {
                PharmaciesMapFragment.Display(_pharmaciesAndRests);
                _fragmentThatShowsPharmacies = 0;
            }
            if (PharmaciesListFragment != null)
            {
                if (CurrentFragment == PharmaciesListFragment)
                {
                    PharmaciesListFragment.Display(_medicineHeader, _dosageTitle, _dosagesCount, Region, _userTown, _pharmaciesAndRestsOfTown);
                    _fragmentThatShowsPharmacies = 1;
                }
                else
                {
                    _listNeedsToShowTown = true;
                }
            }
        }

        /// <summary>
        /// The pharmacy must be a key of the full set from the last load, or the lookup throws. The
        /// pharmacy, its rests and the region go to the details activity as JSON strings.
        /// </summary>
        public void ShowPharmacyInfo(Pharmacy pharmacy)
        {
			StartActivity(new Intent(Activity, typeof(PharmacyInfoActivity)).PutExtra("pharmacy", JsonConvert.SerializeObject(pharmacy)).PutExtra("rests", JsonConvert.SerializeObject(_pharmaciesAndRests[pharmacy])).PutExtra("region", JsonConvert.SerializeObject(Region)));
        }

        public void ChangeFragmentFab_Click(object sender, EventArgs e)
        {
			ChangeFragment();
        }

		/// <summary>
		/// Toggles between list and map and logs the direction. A fragment that has not shown data
		/// yet is filled on the way in, with the host's progress bar on during that. The state then
		/// becomes 2, so later toggles only show and hide.
		/// </summary>
		private void ChangeFragment()
        {
            if (CurrentFragment == PharmaciesListFragment)
            {
				GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ChangePharmaciesView, "To map");
                if (PharmaciesMapFragment == null)
                {
                    // This runs on the first switch when only the list was created.
                    // ExecutePendingTransactions attaches the new map at once, so Display below
                    // can use it.
                    var transaction = Activity.SupportFragmentManager.BeginTransaction();
                    transaction.SetCustomAnimations(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                    transaction.Hide(CurrentFragment);
                    transaction.Add(Resource.Id.container, this.PharmaciesMapFragment = new PharmaciesMapFragment(), "PharmaciesMapFragment");
                    transaction.CommitAllowingStateLoss();

                    CurrentFragment = PharmaciesMapFragment;
                    Activity.SupportFragmentManager.ExecutePendingTransactions();
                }
                else
                {
                    ShowFragment(PharmaciesMapFragment);
                }

                // A value of 1 means only the list has been given data.
                if (_fragmentThatShowsPharmacies == 1)
                {
                    ((ProgressBarTActivity)Activity).ProgressBarVisibility = true;
                    PharmaciesMapFragment.Display(_pharmaciesAndRests);
                    _fragmentThatShowsPharmacies = 2;
                    ((ProgressBarTActivity)Activity).ProgressBarVisibility = false;
                }
            }
            else
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ChangePharmaciesView, "To list");
                ShowFragment(PharmaciesListFragment);
                // A value of 0 means only the map has data, or nothing has been loaded yet.
                if (_fragmentThatShowsPharmacies == 0)
                {
                    ((ProgressBarTActivity)Activity).ProgressBarVisibility = true;
                    // With nearby-town info, the list uses the town set if data arrived while it
                    // was hidden, otherwise the full set. Without that info it uses the short form
                    // with the town set.
                    if (_nearbyTownNameToInfo != null)
                    {
                        if (_listNeedsToShowTown)
                        {
                            PharmaciesListFragment.Display(_medicineHeader, _dosageTitle, _dosagesCount, Region, _userTown, _userAddress, _pharmaciesAndRestsOfTown, _nearbyTownNameToInfo, _chooseTheDosage);
                        }
                        else
                        {
                            PharmaciesListFragment.Display(_medicineHeader, _dosageTitle, _dosagesCount, Region, _userTown, _userAddress, _pharmaciesAndRests, _nearbyTownNameToInfo, _chooseTheDosage);
                        }
                    }
                    else
                    {
                        PharmaciesListFragment.Display(_medicineHeader, _dosageTitle, _dosagesCount, Region, _userTown, _pharmaciesAndRestsOfTown);
                    }
                    _fragmentThatShowsPharmacies = 2;
                    ((ProgressBarTActivity)Activity).ProgressBarVisibility = false;
                }
            }
        }

        /// <summary>
        /// Does nothing for a null or already visible fragment. CurrentFragment changes before the
        /// commit, and the commit is executed at once. Any exception is logged, not thrown.
        /// </summary>
        private void ShowFragment(Android.Support.V4.App.Fragment fragment)
        {
            try
            {
                if (fragment == null || fragment.IsVisible)
                {
                    return;
                }
                var transaction = Activity.SupportFragmentManager.BeginTransaction();
                transaction.SetCustomAnimations(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                transaction.Hide(CurrentFragment);
                transaction.Show(fragment);
                CurrentFragment = fragment;
                transaction.CommitAllowingStateLoss();
                Activity.SupportFragmentManager.ExecutePendingTransactions();
            }
            catch (Exception e)
            {
                GAService.GetGASInstance().TrackAppException("ShowFragment " + e.Message, e);
            }
        }
        
        /// <summary>
        /// Posted to the UI thread, so any thread may call it, such as through the parser callback.
        /// A finishing activity gets no dialog, and OK only dismisses it.
        /// </summary>
        private void NoPharmaciesDialog(string medicineHeader)
        {
            Activity.RunOnUiThread(() =>
            {
                try
                {
                    if (Activity.IsFinishing)
                    {
                        return;
                    }
                    string message = Resources.GetString(Resource.String.no_medicine_pharmacies_info_message) + medicineHeader + Resources.GetString(Resource.String.no_medicine_pharmacies_info_message2);

                    AlertDialog.Builder alert = new AlertDialog.Builder(Activity, Resource.Style.AlertDialogCustom);
                    alert.SetMessage(message);
                    alert.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                    });
                    alert.Show();
                }
                catch (Exception exception)
                {
                    GAService.GetGASInstance().TrackAppException("noPharmaciesDialog", exception);
                }
            });
        }

        /// <summary>
        /// The same dialog pattern for an empty pharmacy list, but without the finishing check.
        /// </summary>
        private void NoPharmaciesFoundDialog()
        {
            Activity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(Activity, Resource.Style.AlertDialogCustom);
                    alert.SetMessage(Resources.GetString(Resource.String.no_pharmacies_in_region));
                    alert.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                    });
                    alert.Show();
                }
                catch (Exception exception)
                {
                    GAService.GetGASInstance().TrackAppException("noPharmaciesFoundDialog", exception);
                }
            });
        }
    }
}
