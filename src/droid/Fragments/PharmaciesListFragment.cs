/*
 * Shows a town's pharmacies in a list, either for the user's current town (with address, nearby
 * towns and a dosage choice) or in a reduced form for a nearby town. Each Display call rebuilds
 * the sort and filter choices, creates a new adapter, wires its click events to the hosting
 * activity, and swaps the adapter and a new spacing decoration into the recycler view on the UI
 * thread. The sort and filter dialogs read and update the same index fields that Display resets.
 * When the host is a PharmaciesActivity showing the list with auto-update on, a timer asks for the
 * region once if no location has arrived yet.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Velrevel.droid.Activities;
using Velrevel.droid.Classes;
using Velrevel.droid.Classes.Adapters;
using Velrevel.droid.Classes.Views;
using Velrevel.shared;
using Velrevel.shared.Classes;
using static Velrevel.shared.Enums;
using EventArgs = System.EventArgs;

namespace Velrevel.droid.Fragments
{
    /// <summary>
    /// The host activity must implement IGooglePlayServicesChecker and
    /// IPharmaciesFragmentContainer, because OnCreateView casts Activity to both without checking.
    /// </summary>
    public class PharmaciesListFragment : Fragment
    {
        /// <summary>
        /// Each Display call replaces the handler, so OnResume refreshes only the adapter shown.
        /// </summary>
        public EventHandler RefreshPharmaciesWithReserves;

        /// <summary>
        /// Its empty view is the text view bound in OnCreateView.
        /// </summary>
        private EmptyRecyclerView _pharmaciesRecyclerView;
        /// <summary>
        /// Holds the decoration now attached, so it can be removed before a new one is added;
        /// otherwise decorations would pile up and their offsets would add together.
        /// </summary>
        private PharmaciesListVerticalSpaceItemDecoration _decoration;

        /// <summary>
        /// Its click goes to ChangeFragmentFab_Click on the container's PharmaciesFragment.
        /// </summary>
        private Button _changeFragment_List;
        
        /// <summary>
        /// Parallel with _sortings: the same index gives a sorting and its dialog title.
        /// </summary>
        private string[] _sortingsTitles;
        private PharmaciesSorting[] _sortings;
        /// <summary>
        /// Index into both sorting arrays, set to 0 or 2 by SetSortings on each Display.
        /// </summary>
        private int _currentSortingIndex;

        /// <summary>
        /// Parallel with _filters, in the same order.
        /// </summary>
        private string[] _filtersTitles;
        private PharmaciesFilter[] _filters;
        /// <summary>
        /// Index into both filter arrays, reset to 0 by SetFilters on each Display.
        /// </summary>
        private int _currentFilterIndex;

        /// <summary>
        /// Starts as an idle timer, so OnCreateView can dispose the current instance before it
        /// replaces it.
        /// </summary>
        public Timer RegionTimer { get; private set; } = new Timer();
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            View view = inflater.Inflate(Resource.Layout.pharmaciesListFragment, container, false);

            _pharmaciesRecyclerView = view.FindViewById<EmptyRecyclerView>(Resource.Id.fragmentPharmaciesListRecyclerView);
            _pharmaciesRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            _pharmaciesRecyclerView.SetEmptyView(view.FindViewById<TextView>(Resource.Id.fragmentPharmaciesListRecyclerViewEmptyView));

            _changeFragment_List = view.FindViewById<Button>(Resource.Id.fragmentPharmaciesListFab);
            // The button is hidden when the activity reports that Google Play services are
            // missing.
            if (!((IGooglePlayServicesChecker)Activity).GooglePlayServicesAreInstalled)
            {
                _changeFragment_List.Visibility = ViewStates.Gone;
            }
            _changeFragment_List.Click += ((IPharmaciesFragmentContainer)Activity).PharmaciesFragment.ChangeFragmentFab_Click;

            // A saved "pharmaciesViewType" wins over the "ABTestPharmacyViewType" value, and
            // either one defaults to "map".
            ISharedPreferences sharedPref = global::Android.App.Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            string viewType = sharedPref.Contains("pharmaciesViewType") ? sharedPref.GetString("pharmaciesViewType", "map") : sharedPref.GetString("ABTestPharmacyViewType", "map");
            // The timer is started only in a PharmaciesActivity that shows the list, either
            // because Play services are missing or because "list" was chosen. Because of the
            // else-if, a PharmaciesActivity in map mode gets neither branch.
            if (Activity is PharmaciesActivity pharmaciesActivity && (!pharmaciesActivity.GooglePlayServicesAreInstalled || viewType == "list"))
            {
                // Auto-update is on unless it has been stored as false.
                var isAutoupdate = sharedPref.GetBoolean("autoupdateLocation", true);
                if (isAutoupdate)
                {
                    // Disposes the previous timer so it cannot fire alongside the new one.
                    RegionTimer.Dispose();
                    // System.Timers intervals are in milliseconds, so the integer resource is read
                    // as a delay in milliseconds.
                    RegionTimer = new Timer(Resources.GetInteger(Resource.Integer.RegionTimerPeriod));
                    RegionTimer.Elapsed += RegionTimer_Elapsed;
                    RegionTimer.Enabled = true;
                    Toast.MakeText(Activity, Resource.String.YourLocationIsYetGetting, ToastLength.Short).Show();
                }
            }
            else if (Activity is NearbyTownPharmaciesActivity nearbyTownPharmaciesActivity)
            {
                // Tells the nearby-town activity that the list fragment's view now exists.
                nearbyTownPharmaciesActivity.FragmentsAreReady();
            }

            return view;
        }

        /// <summary>
        /// async void because it is an event handler. All work sits inside the try, because an
        /// exception escaping an async void method would bring down the process.
        /// </summary>
        private async void RegionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Disposing the timer that fired stops any later ticks, so the region check runs at
            // most once per OnCreateView.
            try
            {
                ((Timer)sender).Dispose();

                // Elapsed runs on a thread-pool thread, so the host is checked again when the tick
                // arrives.
                if (!(Activity is PharmaciesActivity))
                {
                    return;
                }

                // Acts only while the container has no map fragment.
                if (Activity is PharmaciesActivity pharmaciesActivity && pharmaciesActivity.PharmaciesFragment.PharmaciesMapFragment == null)
                {
                    // A Region equal to a default-constructed one means no region has been set.
                    // With no location received either, the region is fetched and
                    // OnLocationReceived is raised with empty args.
                    if (pharmaciesActivity.ReceivedLocation == false && pharmaciesActivity.PharmaciesFragment.Region.Equals(new Region()))
                    {
                        GAService.GetGASInstance().TrackAppEvent(GAEventCategory.GetRegion, "List");
                        await pharmaciesActivity.GetRegionAsync();
                        pharmaciesActivity.OnLocationReceived(EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("RegionTimer_Elapsed L", ex);
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // The handler is null until the first Display, so a resume before any list has been
            // shown does nothing.
            RefreshPharmaciesWithReserves?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the list for the current town. The view work is posted through RunOnUiThread, so
        /// callers may be on a background thread.
        /// </summary>
        public void Display(string medicineHeader, string dosageTitle, int dosagesCount, Region region,
                            string userTown, string userAddress,
                            Dictionary<Pharmacy, List<Rest>> pharmaciesAndRestsOfTown,
                            Dictionary<string, NearbyTownInfo> nearbyTownNameToInfo,
                            Action chooseTheDosage)
        {
            // Both setters overwrite the index fields, so a sort or filter picked for an earlier
            // adapter does not carry over.
            SetSortings();
            SetFilters();

            var listRecyclerAdapter = new CurrentPharmaciesAndRestsRecyclerAdapter(Activity,
                medicineHeader, dosageTitle, dosagesCount,
                pharmaciesAndRestsOfTown, region,
                userTown, userAddress, nearbyTownNameToInfo);
            // The new adapter starts with distance or relevance sorting, as SetSortings chose, and
            // with the first filter.
            listRecyclerAdapter.SetSortingValues(_sortings[_currentSortingIndex], _sortingsTitles[_currentSortingIndex]);
            listRecyclerAdapter.FilterBy(_filters[_currentFilterIndex], _filtersTitles[_currentFilterIndex]);
            listRecyclerAdapter.PharmacyClick += (sender, pharmacy) =>
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.PharmacyClick, "From list");
                ((IPharmaciesFragmentContainer)Activity).PharmaciesFragment.ShowPharmacyInfo(pharmacy);
            };
            listRecyclerAdapter.SortClick += PharmaciesRecyclerAdapter_SortClick;
            listRecyclerAdapter.FilterClick += PharmaciesRecyclerAdapter_FilterClick;
            // The town and address screens both use request code 1, and the hosting activity
            // receives their results.
            listRecyclerAdapter.UserTownClick += (c, d) =>
            {
                ((global::Android.App.Activity)Activity).StartActivityForResult(new Intent(Activity, typeof(ChangeTownActivity)), 1);
            };
            listRecyclerAdapter.UserAddressClick += (c, d) =>
            {
                ((global::Android.App.Activity)Activity).StartActivityForResult(new Intent(Activity, typeof(ChangeAddressActivity)), 1);
            };
            // Choosing a dosage is left to the caller's callback.
            listRecyclerAdapter.DosagesClick += (o, e) => chooseTheDosage();
            listRecyclerAdapter.NearbyTownClick += (sender, townName) =>
            {
                // The indexer throws KeyNotFoundException if the adapter raises a town name that
                // is not in nearbyTownNameToInfo.
                var nearbyTownInfo = nearbyTownNameToInfo[townName];
                // Region and town info travel as JSON strings, since Intent extras take only
                // simple types.
                Activity.StartActivity(new Intent(Activity, typeof(NearbyTownPharmaciesActivity))
                    .PutExtra("MedicineHeader", medicineHeader)
                    .PutExtra("DosageTitle", dosageTitle)
                    .PutExtra("Region", JsonConvert.SerializeObject(region))
                    .PutExtra("NearbyTownInfo", JsonConvert.SerializeObject(nearbyTownInfo))
                    .PutExtra("DosagesCount", dosagesCount));
                return;
            };

            // Only the adapter shown now needs the cart's pharmacies, so it replaces any earlier one.
            RefreshPharmaciesWithReserves = (sender, args) => listRecyclerAdapter.RefreshPharmaciesWithReserves();

            // Adapter and decoration changes touch views, so they must run on the UI thread.
            Activity.RunOnUiThread(new Action(() =>
            {
                try
                {
                    _pharmaciesRecyclerView.SetAdapter(listRecyclerAdapter);

                    if (_decoration != null)
                    {
                        _pharmaciesRecyclerView.RemoveItemDecoration(_decoration);
                    }
                    // The first pair holds row 0 and the header height, rounded to whole pixels
                    // (24.6 becomes 25). The second holds the row just past the header rows and
                    // pharmacies: with 2 header rows and 5 pharmacies, that row is 7.
                    _decoration = new PharmaciesListVerticalSpaceItemDecoration(
                        (0, (int)Math.Round(Resources.GetDimension(Resource.Dimension.PharmaciesListCurrentTownHeaderItemDecorationHeight))),
                        (PharmaciesAndRestsRecyclerAdapter.HeaderRowsCount + listRecyclerAdapter.PharmaciesCount, 1));
                    
                    _pharmaciesRecyclerView.AddItemDecoration(_decoration);
                }
                catch (Exception e)
                {
                    GAService.GetGASInstance().TrackAppException("SetAdapter PharmaciesList", e);
                }
            }));
        }

        /// <summary>
        /// Reduced list for a nearby town. It has no address, town-change, dosage or nearby-town
        /// events, and it reports clicks and errors under its own labels.
        /// </summary>
        public void Display(string medicineHeader, string dosageTitle, int dosagesCount, Region region,
                            string userTown,
                            Dictionary<Pharmacy, List<Rest>> pharmaciesAndRestsOfTown)
        {
            SetSortings();
            SetFilters();

            var listRecyclerAdapter = new NearbyPharmaciesAndRestsRecyclerAdapter(Activity,
                medicineHeader, dosageTitle, dosagesCount,
                pharmaciesAndRestsOfTown, region,
                userTown);
            listRecyclerAdapter.SetSortingValues(_sortings[_currentSortingIndex], _sortingsTitles[_currentSortingIndex]);
            listRecyclerAdapter.FilterBy(_filters[_currentFilterIndex], _filtersTitles[_currentFilterIndex]);
            listRecyclerAdapter.PharmacyClick += (sender, pharmacy) =>
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.PharmacyClick, "From nearby list");
                ((IPharmaciesFragmentContainer)Activity).PharmaciesFragment.ShowPharmacyInfo(pharmacy);
            };
            listRecyclerAdapter.SortClick += PharmaciesRecyclerAdapter_SortClick;
            listRecyclerAdapter.FilterClick += PharmaciesRecyclerAdapter_FilterClick;
            
            // Replaces any handler left by the other overload, so OnResume refreshes only this
            // adapter.
            RefreshPharmaciesWithReserves = (sender, args) => listRecyclerAdapter.RefreshPharmaciesWithReserves();

            Activity.RunOnUiThread(new Action(() =>
            {
                try
                {
                    _pharmaciesRecyclerView.SetAdapter(listRecyclerAdapter);
                    
                    if (_decoration != null)
                    {
                        _pharmaciesRecyclerView.RemoveItemDecoration(_decoration);
                    }
                    // The pharmacy count comes from this adapter after filtering, so the second
                    // position follows the rows actually shown.
                    _decoration = new PharmaciesListVerticalSpaceItemDecoration(
                        (0, (int)Math.Round(Resources.GetDimension(Resource.Dimension.PharmaciesListCurrentTownHeaderItemDecorationHeight))),
                        (PharmaciesAndRestsRecyclerAdapter.HeaderRowsCount + listRecyclerAdapter.PharmaciesCount, 1));
                    
                    _pharmaciesRecyclerView.AddItemDecoration(_decoration);
                }
                catch (Exception e)
                {
                    GAService.GetGASInstance().TrackAppException("SetAdapter Nearby PharmaciesList", e);
                }
            }));
        }

        /// <summary>
        /// Fills the parallel sorting arrays and picks the starting index.
        /// </summary>
        private void SetSortings()
        {
            _sortingsTitles = new string[3];
            _sortings = new PharmaciesSorting[3];

            _sortingsTitles[0] = Resources.GetString(Resource.String.PharmaciesListSortByDistance);
            _sortings[0] = PharmaciesSorting.ByDistance;
            _sortingsTitles[1] = Resources.GetString(Resource.String.PharmaciesListSortByPrice);
            _sortings[1] = PharmaciesSorting.ByPrice;
            _sortingsTitles[2] = Resources.GetString(Resource.String.PharmaciesListSortByRelevance);
            _sortings[2] = PharmaciesSorting.ByRelevance;

            // Distance (0) is the default only when the container's region is a precise place.
            // Otherwise, including when the activity is not a container, relevance (2) is used.
            _currentSortingIndex = Activity is IPharmaciesFragmentContainer pharmaciesFragmentContainer && pharmaciesFragmentContainer.PharmaciesFragment.Region.IsPrecisePlace ? 0 : 2;
        }

        private void SetFilters()
        {
            // The titles must stay in the same order as _filters, because both are read with one
            // index.
            _filtersTitles = new[]
            {
                Resources.GetString(Resource.String.AllPharmacies),
                Resources.GetString(Resource.String.MyPharmacies),
                Resources.GetString(Resource.String.OpenNow),
                Resources.GetString(Resource.String.WithTheAbilityToReserve),
            };

            _filters = new[]
            {
                PharmaciesFilter.AllPharmacies,
                PharmaciesFilter.MyPharmacies,
                PharmaciesFilter.OpenNow,
                PharmaciesFilter.WithTheAbilityToReserve
            };

            _currentFilterIndex = 0;
        }

        /// <summary>
        /// The sender is the adapter that raised SortClick, so the chosen sorting goes back to that
        /// adapter.
        /// </summary>
        private void PharmaciesRecyclerAdapter_SortClick(object sender, EventArgs e)
        {
            try
            {
                var dialog = new AlertDialog.Builder(Activity, Resource.Style.AlertDialogCustom);
                dialog.SetTitle(Resource.String.SortBy);
                // A tap applies the choice and dismisses the dialog, so the Apply button below has
                // nothing left to do.
                dialog.SetSingleChoiceItems(_sortingsTitles, _currentSortingIndex, (o, args) =>
                {
                    int tappedItemInCurrentIndex = args.Which;
                    (o as AlertDialog).Dismiss();

                    // Tapping the item already selected changes nothing.
                    if (_currentSortingIndex == tappedItemInCurrentIndex)
                    {
                        return;
                    }

                    // When SortBy returns false, the index stays unchanged and the dialog shows
                    // the old choice next time. The "as" cast yields null when the sender is not a
                    // PharmaciesAndRestsRecyclerAdapter.
                    if (!(sender as PharmaciesAndRestsRecyclerAdapter).SortBy(_sortings[tappedItemInCurrentIndex], _sortingsTitles[tappedItemInCurrentIndex]))
                    {
                        return;
                    }

                    _currentSortingIndex = tappedItemInCurrentIndex;

                    // Records the title of the sorting now in effect.
                    GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ChangeSort, _sortingsTitles[_currentSortingIndex]);
                });
                dialog.SetPositiveButton(Resource.String.Apply, (c, d) =>
                {
                });
                dialog.Show();
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("sortingsDialog", ex);
            }
        }

        /// <summary>
        /// Same dialog pattern as sorting, but here the filter index is stored before the adapter
        /// is checked.
        /// </summary>
        private void PharmaciesRecyclerAdapter_FilterClick(object sender, EventArgs e)
        {
            try
            {
                var dialog = new AlertDialog.Builder(Activity, Resource.Style.AlertDialogCustom);
                dialog.SetTitle(Resource.String.Filter);
                dialog.SetSingleChoiceItems(_filtersTitles, _currentFilterIndex, (o, args) =>
                {
                    var tappedItemInCurrentIndex = args.Which;
                    (o as AlertDialog).Dismiss();

                    if (_currentFilterIndex == tappedItemInCurrentIndex)
                    {
                        return;
                    }

                    _currentFilterIndex = tappedItemInCurrentIndex;

                    // Apart from the stored index, nothing happens unless the sender is a
                    // PharmaciesAndRestsRecyclerAdapter.
                    if (!(sender is PharmaciesAndRestsRecyclerAdapter pharmaciesAndRestsRecyclerAdapter))
                    {
                        return;
                    }

                    pharmaciesAndRestsRecyclerAdapter.FilterBy(_filters[_currentFilterIndex], _filtersTitles[_currentFilterIndex]);

                    // Filtering changes PharmaciesCount, so the decoration is rebuilt from the new
                    // count, for example 2 header rows and 3 pharmacies now open give row 5.
                    if (_decoration != null)
                    {
                        _pharmaciesRecyclerView.RemoveItemDecoration(_decoration);
                    }
                    _decoration = new PharmaciesListVerticalSpaceItemDecoration(
                        (0, (int)Math.Round(Resources.GetDimension(Resource.Dimension.PharmaciesListCurrentTownHeaderItemDecorationHeight))),
                        (PharmaciesAndRestsRecyclerAdapter.HeaderRowsCount + pharmaciesAndRestsRecyclerAdapter.PharmaciesCount, 1));
                    
                    _pharmaciesRecyclerView.AddItemDecoration(_decoration);

                    // Records the title of the filter now in effect.
                    GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ChangeFilter, _filtersTitles[_currentFilterIndex]);
                });
                dialog.SetPositiveButton(Resource.String.Apply, (c, d) =>
                {
                });
                dialog.Show();
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("filtersDialog", ex);
            }
        }
    }
}
