/*
 * Abstract adapter that lists pharmacies with their rests for a medicine, below a fixed number of
 * header rows. _pharmaciesAndRestsActual keeps the full set given at construction, and
 * _pharmaciesAndRests is the shown subset in shown order. FilterBy derives the subset from the
 * full set and then calls SortBy. SortBy reorders, moves pharmacies found in the stored cart to
 * the front, rebuilds the position list and counts, and calls NotifyDataSetChanged. Rows map to
 * pharmacies through PharmacyPosition. Taps on the sort and filter areas, on a pharmacy row and on
 * its buy button are raised outward as SortClick, FilterClick and PharmacyClick.
 */
using Android.Content;
using Android.Content.Res;
using Android.Support.V4.Content.Res;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Velrevel.shared;
using Velrevel.shared.Classes;
using static Velrevel.shared.Enums;
using static Android.Support.V7.Widget.RecyclerView;

namespace Velrevel.droid.Classes.Adapters
{
    public abstract class PharmaciesAndRestsRecyclerAdapter : Adapter
    {
        /// <summary>
        /// Number of rows before the first pharmacy. PharmacyPosition subtracts it to turn an
        /// adapter position into an index in _pharmacies.
        /// </summary>
        public const int HeaderRowsCount = 2;
        /// <summary>
        /// Values are cast to and from int as RecyclerView view types.
        /// </summary>
        protected enum PharmaciesListViewType
        {
            SortAndFilter,
            PharmacyAndRests,
            ListHeader,
            NearbyTown,
            NearbyTownsTitle
        }

        /// <summary>
        /// Holder for the header row. The sort and filter click handlers are attached once, when
        /// the holder is created, and call back into the adapter.
        /// </summary>
        public class SortAndFilterView : ViewHolder
        {
            public LinearLayout SortLayout { get; set; }
            public TextView SortedBy { get; set; }
            public LinearLayout FilterLayout { get; set; }
            public TextView FilteredBy { get; set; }
            public SortAndFilterView(View view, LinearLayout sortLayout, LinearLayout filterLayout, Action sortListener, Action filterListener) : base(view)
            {
                SortLayout = sortLayout;
                FilterLayout = filterLayout;

                SortLayout.Click += delegate
                {
                    sortListener();
                };
                FilterLayout.Click += delegate
                {
                    filterListener();
                };
            }
        }

        /// <summary>
        /// Holder for one pharmacy. The whole row and its Buy button both call the same listener.
        /// AdapterPosition is read at click time, so the index matches the row's current place
        /// after the list moves.
        /// </summary>
        public class PharmacyAndRestsView : ViewHolder
        {
            public TextView PharmacyName { get; set; }
            public TextView YouMakingReserveHere { get; set; }
            public TextView PharmacyAddressAndDistance { get; set; }
            public TextView PharmacySchedule { get; set; }
            public LinearLayout MedicinesLayout { get; set; }

            public Button Buy { get; set; }

            public PharmacyAndRestsView(View view, Action<int> listener, Button buy) : base(view)
            {
                view.Click += delegate
                {
                    listener(AdapterPosition);
                };

                Buy = buy;
                Buy.Click += delegate
                {
                    listener(AdapterPosition);
                };
            }
        }

        public event EventHandler SortClick;
        public event EventHandler FilterClick;
        public event EventHandler<Pharmacy> PharmacyClick;

        protected Context _context;

        protected readonly string _medicineHeader;
        protected readonly string _dosageTitle;

        /// <summary>
        /// Shown subset in shown order. Its key order is the source of _pharmacies and so of row
        /// positions.
        /// </summary>
        protected Dictionary<Pharmacy, List<Rest>> _pharmaciesAndRests;
        /// <summary>
        /// Full set from construction, used as the base for every filter and as the reference order
        /// for relevance sorting.
        /// </summary>
        protected Dictionary<Pharmacy, List<Rest>> _pharmaciesAndRestsActual;

        /// <summary>
        /// Snapshot of the shown keys, indexed by PharmacyPosition. It must be rebuilt whenever
        /// _pharmaciesAndRests changes order or content.
        /// </summary>
        protected List<Pharmacy> _pharmacies;

        protected Region _region;
        protected readonly string _userTown;

        /// <summary>
        /// Total rests across the shown pharmacies, recomputed alongside PharmaciesCount.
        /// </summary>
        protected int _restsCount;
        protected int _dosagesCount;

        /// <summary>
        /// Pharmacies in the stored cart. They get the reserve marker and are moved to the top by
        /// SortBy.
        /// </summary>
        private HashSet<Pharmacy> _pharmaciesWithReserves;

        /// <summary>
        /// Reapplied by FilterBy through SortBy. It is only set when SetSortingValues runs.
        /// </summary>
        protected PharmaciesSorting _currentSorting;
        protected string _currentSortingTitle;

        protected PharmaciesFilter _currentFilter;
        protected string _currentFilterTitle;

        /// <summary>
        /// Localized texts read once in the constructor, so binding does not look up resources for
        /// each row.
        /// </summary>
        protected readonly string roundTheClock;
        protected readonly string dayOff;
        protected readonly string isOpened;
        protected readonly string isClosed;
        protected readonly string willOpen;
        protected readonly string at;
        protected readonly string tomorrow;
        protected readonly string from;
        protected readonly string kilometers;
        protected readonly string meters;
        protected readonly string unknownPriceList;
        protected readonly string buyWithDiscount;
        protected readonly string buy;
        protected readonly string allDosages;

        /// <summary>
        /// Day names array passed on to SetSchedule.
        /// </summary>
        protected readonly string[] daysAccusative;

        /// <summary>
        /// Count of shown pharmacies; it excludes the header rows.
        /// </summary>
        public int PharmaciesCount { get; private set; }

        /// <summary>
        /// Both dictionary fields start as the same reference. A filter later replaces
        /// _pharmaciesAndRests with a new dictionary, and the full set stays in
        /// _pharmaciesAndRestsActual.
        /// </summary>
        public PharmaciesAndRestsRecyclerAdapter(Context context, string medicineHeader, string dosageTitle, int dosagesCount, Dictionary<Pharmacy, List<Rest>> pharmaciesAndRests, Region region, string userTown)
        {
            _context = context;

            _medicineHeader = medicineHeader;
            _dosageTitle = dosageTitle;
            _dosagesCount = dosagesCount;
            _pharmaciesAndRests = pharmaciesAndRests;
            _pharmaciesAndRestsActual = pharmaciesAndRests;
            _pharmacies = _pharmaciesAndRests.Keys.ToList();
            _region = region;
            _userTown = userTown;

            PharmaciesCount = _pharmacies.Count;
            _restsCount = _pharmaciesAndRests.RestsCount();

            roundTheClock = _context.Resources.GetString(Resource.String.pharmacy_schedule_work_day_24h_title);

            dayOff = _context.Resources.GetString(Resource.String.day_off);

            isOpened = _context.Resources.GetString(Resource.String.opened_now);

            isClosed = _context.Resources.GetString(Resource.String.closed_at);

            willOpen = _context.Resources.GetString(Resource.String.opens_at);

            at = _context.Resources.GetString(Resource.String.at_time);

            daysAccusative = _context.Resources.GetStringArray(Resource.Array.days_accusative_array);

            tomorrow = _context.Resources.GetString(Resource.String.tomorrow);

            from = _context.Resources.GetString(Resource.String.from);

            kilometers = _context.Resources.GetString(Resource.String.kilometers);

            meters = _context.Resources.GetString(Resource.String.meters);

            unknownPriceList = _context.Resources.GetString(Resource.String.unknown_price_list);

            buyWithDiscount = _context.Resources.GetString(Resource.String.buy_with_discount);

            buy = _context.Resources.GetString(Resource.String.buy);

            allDosages = _context.Resources.GetString(Resource.String.all_dosages);

            // Loads the cart pharmacies last, so _pharmaciesWithReserves is set before any sort or
            // bind reads it.
            RefreshPharmaciesWithReserves();
        }

        /// <summary>
        /// Only the header and pharmacy view types get a holder built here.
        /// </summary>
        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch ((PharmaciesListViewType)viewType)
            {
                case PharmaciesListViewType.SortAndFilter:
                    View viewSortAndFilter = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.sort_and_filter_layout, parent, false);
                    LinearLayout sortLayout = viewSortAndFilter.FindViewById<LinearLayout>(Resource.Id.sorted_by_layout);
                    TextView sortedBy = viewSortAndFilter.FindViewById<TextView>(Resource.Id.sorted_by);
                    LinearLayout filterLayout = viewSortAndFilter.FindViewById<LinearLayout>(Resource.Id.filtered_by_layout);
                    TextView filteredBy = viewSortAndFilter.FindViewById<TextView>(Resource.Id.filtered_by);

                    // OnSortClick and OnFilterClick are passed as the holder's actions, so header
                    // taps surface as the adapter's events.
                    return new SortAndFilterView(viewSortAndFilter, sortLayout, filterLayout, OnSortClick, OnFilterClick) { SortedBy = sortedBy, FilteredBy = filteredBy };

                case PharmaciesListViewType.PharmacyAndRests:
                    View viewPharmacyAndRests = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.pharmacy_and_rests_layout, parent, false);
                    TextView pharmacyName = viewPharmacyAndRests.FindViewById<TextView>(Resource.Id.tv_pharmacy_name);
                    TextView youMakingReserveHere = viewPharmacyAndRests.FindViewById<TextView>(Resource.Id.tv_pharmacy_you_making_reserve_here);
                    TextView pharmacyAddressAndDistance = viewPharmacyAndRests.FindViewById<TextView>(Resource.Id.tv_pharmacy_address_and_distance);
                    TextView pharmacySchedule = viewPharmacyAndRests.FindViewById<TextView>(Resource.Id.pharmacy_schedule);
                    LinearLayout medicinesLayout = viewPharmacyAndRests.FindViewById<LinearLayout>(Resource.Id.medicines_layout);

                    Button pharmacyBuy = viewPharmacyAndRests.FindViewById<Button>(Resource.Id.pharmacy_buy);

                    // OnItemClick receives the adapter position and maps it to a pharmacy.
                    return new PharmacyAndRestsView(viewPharmacyAndRests, OnItemClick, pharmacyBuy) { PharmacyName = pharmacyName, YouMakingReserveHere = youMakingReserveHere, PharmacyAddressAndDistance = pharmacyAddressAndDistance, PharmacySchedule = pharmacySchedule, MedicinesLayout = medicinesLayout };
            }
            return null;
        }

        public override void OnBindViewHolder(ViewHolder holder, int position)
        {
            // Dispatches on the view type reported for the position. Only these two types are
            // bound here.
            switch (GetItemViewType(position))
            {
                case (int)PharmaciesListViewType.SortAndFilter:
                    SortAndFilterView sortAndFilterView = holder as SortAndFilterView;
                    // The titles come from SetSortingValues and FilterBy.
                    sortAndFilterView.SortedBy.Text = _currentSortingTitle;
                    sortAndFilterView.FilteredBy.Text = _currentFilterTitle;
                    break;

                case (int)PharmaciesListViewType.PharmacyAndRests:

                    PharmacyAndRestsView pharmacyAndRestsView = holder as PharmacyAndRestsView;
                    // The holder may be recycled from another pharmacy, so its old medicine rows
                    // are cleared before new ones are added.
                    pharmacyAndRestsView.MedicinesLayout.RemoveAllViews();
                    // Example: with 2 header rows, adapter position 2 maps to _pharmacies[0].
                    Pharmacy pharmacy = _pharmacies[PharmacyPosition(position)];

                    pharmacyAndRestsView.PharmacyName.Text = pharmacy.Name;
                    // The address text is reset on every bind, so the distance appended below
                    // never builds up across rebinds.
                    pharmacyAndRestsView.PharmacyAddressAndDistance.Text = pharmacy.FullTownAddress;

                    // Visibility is set in both branches because recycled holders keep whatever
                    // state they had last.
                    if (_pharmaciesWithReserves.Contains(pharmacy))
                    {
                        pharmacyAndRestsView.YouMakingReserveHere.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        pharmacyAndRestsView.YouMakingReserveHere.Visibility = ViewStates.Gone;
                    }

                    // A pharmacy without schedule data hides the schedule line instead of showing
                    // stale text.
                    if (pharmacy.ScheduleValue == null)
                    {
                        pharmacyAndRestsView.PharmacySchedule.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        pharmacyAndRestsView.PharmacySchedule.Visibility = ViewStates.Visible;
                        pharmacyAndRestsView.PharmacySchedule.SetSchedule(pharmacy, roundTheClock, dayOff, isOpened, isClosed, willOpen, at, daysAccusative, tomorrow);
                    }
         
                    // Distance is shown only when the region has a precise location to measure
                    // from.
                    if (_region.IsPrecisePlace)
                    {
                        double distanceTo = _region.PreciseLocation.DistanceTo(pharmacy.Location);
                        pharmacyAndRestsView.PharmacyAddressAndDistance.Text += " • " + distanceTo.DistanceStringRepresentation(kilometers, meters);
                    }

                    // These flags collect over all rests to decide the Buy button after the loop.
                    bool isAnyAvailableForReserve = false;
                    bool isAnyWithDiscount = false;
                    List<Rest> pharmacyRests = _pharmaciesAndRests[pharmacy];
                    LayoutInflater inflater = (LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService);

                    for (int i = 0; i < pharmacyRests.Count; i++)
                    {
                        // A fresh row is inflated for each rest, so the discount label starts from
                        // its layout default every time.
                        LinearLayout medicineLayout = (LinearLayout)inflater.Inflate(Resource.Layout.pharmacy_and_rests_medicine_layout, pharmacyAndRestsView.MedicinesLayout, false);
                        TextView medicineName = medicineLayout.FindViewById<TextView>(Resource.Id.tv_medicine_name);
                        medicineName.Text = pharmacyRests[i].PharmacyGood.Name;
                        TextView medicinePrice = medicineLayout.FindViewById<TextView>(Resource.Id.tv_medicine_price);

                        // A rest counts as reservable only if its reserve price is known and at
                        // least one unit can be reserved. Otherwise the regular price is shown.
                        if (pharmacyRests[i].ReservePrice.IsUnknown || pharmacyRests[i].ReserveQuantity < 1)
                        {
                            // A zero regular price hides the price view. An unknown price shows
                            // the unknown-price-list text.
                            if (pharmacyRests[i].Price.Value == 0)
                            {
                                medicinePrice.Visibility = ViewStates.Gone;
                            }
                            else
                            {
                                if (!pharmacyRests[i].Price.IsUnknown)
                                {
                                    medicinePrice.TextFormatted = (pharmacyRests[i].Price.ToHtmlString()).FromHtml();
                                }
                                else
                                {
                                    medicinePrice.Text = unknownPriceList;
                                }
                            }
                        }
                        else
                        {
                            // Any one reservable rest is enough to show the Buy button.
                            isAnyAvailableForReserve = true;
                            // The result follows the usual CompareTo sign, with the regular price
                            // compared against the reserve price.
                            switch (pharmacyRests[i].Price.CompareTo(pharmacyRests[i].ReservePrice))
                            {
                                // The regular price is above the reserve price. The reserve price
                                // is shown after the "from" text, the discount label is made
                                // visible, and the Buy label switches to the discount text.
                                case 1:
                                    isAnyWithDiscount = true;
                                    medicinePrice.TextFormatted = (pharmacyRests[i].ReservePrice.ToHtmlStringAfter(from)).FromHtml();
                                    medicineLayout.FindViewById<TextView>(Resource.Id.tv_medicine_price_discount).Visibility = ViewStates.Visible;
                                    break;

                                // Equal prices: no discount, so the label stays hidden.
                                case 0:
                                    medicinePrice.TextFormatted = (pharmacyRests[i].ReservePrice.ToHtmlString()).FromHtml();
                                    break;

                                // The reserve price is above the regular price. The regular price
                                // is shown, or the price view is hidden when it is zero.
                                case -1:
                                    if (pharmacyRests[i].Price.Value == 0)
                                    {
                                        medicinePrice.Visibility = ViewStates.Gone;
                                    }
                                    else
                                    {
                                        medicinePrice.TextFormatted = (pharmacyRests[i].Price.ToHtmlString()).FromHtml();
                                    }
                                    break;
                            }
                        }

                        // The parameters are set explicitly because the row was inflated without
                        // attaching it to its parent.
                        medicineLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

                        pharmacyAndRestsView.MedicinesLayout.AddView(medicineLayout);
                    }

                    // Buy is hidden when nothing can be reserved. Otherwise it reads
                    // buyWithDiscount if at least one rest was discounted, and buy if not.
                    if (!isAnyAvailableForReserve)
                    {
                        pharmacyAndRestsView.Buy.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        pharmacyAndRestsView.Buy.Visibility = ViewStates.Visible;
                        pharmacyAndRestsView.Buy.Text = isAnyWithDiscount ? buyWithDiscount : buy;
                    }

                    break;
            }
        }

        /// <summary>
        /// Reads the "cart" JSON from the "restoreState" preferences. When the key is absent, the
        /// default is a serialized empty Cart, so the result is that cart's Pharmacies. It does not
        /// redraw rows on its own.
        /// </summary>
        public void RefreshPharmaciesWithReserves()
        {
            var sharedPreferences = Android.App.Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            Cart cart = JsonConvert.DeserializeObject<Cart>(sharedPreferences.GetString("cart", JsonConvert.SerializeObject(new Cart())));
            _pharmaciesWithReserves = cart.Pharmacies;
        }

        /// <summary>
        /// Only records the sorting and its title. The order is not changed until SortBy runs.
        /// </summary>
        public void SetSortingValues(PharmaciesSorting sorting, string sortingTitle)
        {
            _currentSorting = sorting;
            _currentSortingTitle = sortingTitle;
        }

        /// <summary>
        /// Returns false and keeps the order when distance sorting is asked for without a precise
        /// location; ChangeAddress is called instead. Only when the sort is applied is the chosen
        /// sorting recorded. The rows are refreshed either way, so a filter that comes through here
        /// is shown.
        /// </summary>
        public bool SortBy(PharmaciesSorting sorting, string sortingTitle)
        {
            bool result = true;
            switch (sorting)
            {
                case PharmaciesSorting.ByDistance:
                    if (_region.IsPrecisePlace)
                    {
                        // Reorders the shown dictionary by distance from the precise location.
                        Sorts.ByDistanceTo(ref _pharmaciesAndRests, _region.PreciseLocation);
                    }
                    else
                    {
                        result = false;
                        ChangeAddress();
                    }
                    break;

                case PharmaciesSorting.ByPrice:
                    Sorts.ByPrice(ref _pharmaciesAndRests);
                    break;

                case PharmaciesSorting.ByRelevance:
                    // Relevance passes the full set from construction as the reference order.
                    TExtensions.OrderDictionaryAsDictionary(ref _pharmaciesAndRests, _pharmaciesAndRestsActual);
                    break;
            }

            if (result)
            {
                // A refused distance sort keeps the previous sorting and its title.
                SetSortingValues(sorting, sortingTitle);
            }

            // Runs after every sort, so pharmacies in the cart stay at the top whichever order was
            // chosen. It is skipped when the cart has none.
            if (_pharmaciesWithReserves.Count > 0)
            {
                TExtensions.OrderDictionaryWithPharmaciesFirst(ref _pharmaciesAndRests, _pharmaciesWithReserves);
            }

            // The positions, count and rest total are rebuilt from the new key order before the
            // list is told to redraw.
            _pharmacies = _pharmaciesAndRests.Keys.ToList();
            PharmaciesCount = _pharmacies.Count;
            _restsCount = _pharmaciesAndRests.RestsCount();
            NotifyDataSetChanged();

            return result;
        }

        /// <summary>
        /// Filters always start from the full set and then reapply the current sort. If that sort
        /// is distance-based and no precise location exists, the filtered set keeps its order.
        /// </summary>
        public void FilterBy(PharmaciesFilter filter, string filterTitle)
        {
            _currentFilter = filter;
            _currentFilterTitle = filterTitle;

            switch (_currentFilter)
            {
                case PharmaciesFilter.AllPharmacies:
                    // Resets to the full set itself, not to a copy.
                    _pharmaciesAndRests = _pharmaciesAndRestsActual;
                    break;
                case PharmaciesFilter.MyPharmacies:
                    // Favorites come from "favoritePharmacies" JSON in the same preferences. A
                    // missing key gives an empty list, so this filter then shows no pharmacies.
                    var sharedPreferences = Android.App.Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
                    List<Pharmacy> favoritePharmacies = JsonConvert.DeserializeObject<List<Pharmacy>>(sharedPreferences.GetString("favoritePharmacies", JsonConvert.SerializeObject(new List<Pharmacy>())));
                    // Membership uses the Pharmacy type's equality through List.Contains.
                    _pharmaciesAndRests = _pharmaciesAndRestsActual.Where(kvp => favoritePharmacies.Contains(kvp.Key)).ToDictionary(kvp => kvp.Key, x => x.Value);
                    break;
                case PharmaciesFilter.OpenNow:
                    // Pharmacies without a schedule are excluded, and IsOpened is never called on
                    // a null schedule.
                    _pharmaciesAndRests = _pharmaciesAndRestsActual.Where(kvp => kvp.Key.ScheduleValue != null && kvp.Key.ScheduleValue.IsOpened())
                        .ToDictionary(kvp => kvp.Key, x => x.Value);
                    break;
                case PharmaciesFilter.WithTheAbilityToReserve:
                    // Keeps pharmacies that have at least one rest whose reserve price is known.
                    _pharmaciesAndRests = _pharmaciesAndRestsActual.Where(kvp => kvp.Value.Exists(rest => !rest.ReservePrice.IsUnknown))
                        .ToDictionary(kvp => kvp.Key, x => x.Value);
                    break;
            }

            // SortBy also rebuilds positions and counts and notifies the list, so the filter takes
            // effect there.
            SortBy(_currentSorting, _currentSortingTitle);
        }

        /// <summary>
        /// Hook that SortBy calls when distance sorting is asked for without a precise location. It
        /// does nothing here, and subclasses can override it.
        /// </summary>
        protected virtual void ChangeAddress()
        {

        }

        /// <summary>
        /// Maps the tapped adapter position past the header rows to its pharmacy before raising
        /// PharmacyClick.
        /// </summary>
        protected void OnItemClick(int position)
        {
            PharmacyClick?.Invoke(this, _pharmacies[PharmacyPosition(position)]);
        }

        protected void OnSortClick()
        {
            SortClick?.Invoke(this, EventArgs.Empty);
        }

        protected void OnFilterClick()
        {
            FilterClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Example: position 5 gives index 3. Header positions 0 and 1 would give negative values.
        /// </summary>
        protected int PharmacyPosition(int position)
        {
            return position - HeaderRowsCount;
        }
    }
}
