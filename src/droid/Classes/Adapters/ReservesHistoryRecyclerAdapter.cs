/*
 * Lists a user's reserves with pharmacy, code, schedule, date, status, product count and total.
 * The constructor decides once whether the last position becomes a "show more" row instead of a
 * reserve. It counts reserves with status 6 or higher and sets the flag only when exactly four are
 * found. `GetItemViewType` uses that flag to pick the row type. Reserve rows report clicks as the
 * matching `ReserveInfo`, and the show-more row raises `ShowAllClick`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes.ViewHolders;
using Velrevel.droid.Classes.Views;
using Velrevel.shared;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Classes.Adapters
{
    public class ReservesHistoryRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The exact number of ended reserves that turns on the show-more row.
        /// </summary>
        private const int MagicNumberOfMaxEndedReserves = 4;

        private readonly Context _context;
        private readonly List<ReserveInfo> _reservesHistory;
        /// <summary>
        /// Computed once in the constructor; later changes to the list do not update it.
        /// </summary>
        private readonly bool _hasMoreToShow;

        public event EventHandler<ReserveInfo> ItemClick;
        public event EventHandler ShowAllClick;

        /// <summary>
        /// Passing false for `checkIfHasMoreToShow` skips the count, so no show-more row ever
        /// appears.
        /// </summary>
        public ReservesHistoryRecyclerAdapter(Context context, List<ReserveInfo> reservesHistory, bool checkIfHasMoreToShow = true)
        {
            _context = context;
            _reservesHistory = reservesHistory;
            // Check if needed to show more
            if (checkIfHasMoreToShow)
            {
                var countOfEndedReserves = 0;
                foreach (var reserve in _reservesHistory)
                {
                    // Statuses of 6 or higher count toward `countOfEndedReserves`. Only a count of
                    // exactly 4 sets the flag, so 3 or 5 leave it false.
                    if (reserve.UserStatus >= 6)
                        countOfEndedReserves++;
                }
                if (countOfEndedReserves == MagicNumberOfMaxEndedReserves) _hasMoreToShow = true;
            }
        }

        /// <summary>
        /// View type 1 is the show-more row, and every other value builds a reserve row.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch(viewType)
            {
                case 1:
                    var showMoreView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.reservelistitem_showmore, parent, false);
                    return new ShowMoreViewHolder(showMoreView, OnShowAllClick);
                default:
                    var reserveInfoView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.reservelistitem_reserve, parent, false);
                    return new ReserveInfoView(reserveInfoView, OnItemClick)
                    {
                        PharmacyName = reserveInfoView.FindViewById<TextView>(Resource.Id.pharmacy_name),
                        ReserveCode = reserveInfoView.FindViewById<TextView>(Resource.Id.reservelistitem_reserve_id),
                        PharmacyAddress = reserveInfoView.FindViewById<TextView>(Resource.Id.pharmacy_address),
                        PharmacySchedule = reserveInfoView.FindViewById<TextView>(Resource.Id.reservelistitem_pharmacy_schedule),
                        ReserveDate = reserveInfoView.FindViewById<TextView>(Resource.Id.reservelistitem_reserve_date),
                        ReserveStatusView = reserveInfoView.FindViewById<ReserveStatusView>(Resource.Id.reservelistitem_reserve_status),
                        ReserveStatus = reserveInfoView.FindViewById<TextView>(Resource.Id.reservelistitem_reserve_status_text),
                        DrugCount = reserveInfoView.FindViewById<TextView>(Resource.Id.reservelistitem_reserve_count),
                        TotalPrice = reserveInfoView.FindViewById<TextView>(Resource.Id.reservelistitem_reserve_price)
                    };
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewType = GetItemViewType(position);
            switch (viewType)
            {
                case 0:
                    var reserveView = holder as ReserveInfoView;

                    var reserve = _reservesHistory[position];

                    reserveView.PharmacyName.Text = reserve.Pharmacy.Name;

                    reserveView.ReserveCode.Text = _context.Resources.GetString(Resource.String.DrugsReserve_ReserveNumber) + " " + reserve.CodeForUser;

                    reserveView.PharmacyAddress.Text = reserve.Pharmacy.FullTownAddress;

                    var schedule = reserveView.PharmacySchedule;
                    // The schedule line is hidden when the pharmacy has no `ScheduleValue`. It is
                    // set visible again otherwise because holders are recycled between reserves.
                    if (reserve.Pharmacy.ScheduleValue == null)
                        schedule.Visibility = ViewStates.Gone;
                    else
                    {
                        schedule.Visibility = ViewStates.Visible;
                        // `SetSchedule` receives all the localized prefixes, worktime messages and
                        // short weekday names it needs, so the adapter itself holds no schedule
                        // logic.
                        schedule.SetSchedule(
                                        reserve.Pharmacy,
                                        _context.Resources.GetString(Resource.String.APTEKA_298_SchedulePrefix),
                                        _context.Resources.GetString(Resource.String.APTEKA_298_Messages_Worktime_WeekendsDay),
                                        _context.Resources.GetString(Resource.String.APTEKA_298_Messages_Worktime_Anytime),
                                        _context.Resources.GetString(Resource.String.APTEKA_298_Messages_Holiday_Today),
                                        _context.Resources.GetString(Resource.String.APTEKA_298_Messages_Worktime_Closed),
                                        _context.Resources.GetString(Resource.String.APTEKA_298_Messages_Worktime_Tommorow),
                                        _context.Resources.GetStringArray(Resource.Array.Time_Short_Weekdays),
                                        _context.Resources.GetString(Resource.String.APTEKA_298_Messages_Worktime_Until_Tommorow)
                                        );
                    }

                    // The label is followed by the reserve date as day.month.year and 24-hour
                    // hour:minute.
                    reserveView.ReserveDate.Text = string.Format("{0} {1:dd.MM.yyyy HH:mm}", _context.Resources.GetString(Resource.String.DrugsReserve_ReserveDate_Label), reserve.ReserveDate);

                    var statusText = "";
                    // When `StatusMap` knows the current status, the status view gets every map
                    // key plus the current status. Otherwise the view is hidden and the text
                    // cleared, so a recycled holder shows nothing from the previous reserve.
                    if (reserve.StatusMap.TryGetValue(reserve.UserStatus, out statusText))
                    {
                        reserveView.ReserveStatusView.SetStatus(
                            reserve.StatusMap.Keys.ToArray(),
                            reserve.UserStatus);
                        reserveView.ReserveStatusView.Visibility = ViewStates.Visible;
                        reserveView.ReserveStatus.Text = statusText;
                    }
                    else
                    {
                        reserveView.ReserveStatusView.Visibility = ViewStates.Gone;
                        reserveView.ReserveStatus.Text = string.Empty;
                    }

                    reserveView.DrugCount.Text = _context.Resources.GetString(Resource.String.Drugs_Label_Drugs) + " " + reserve.ProductsCount().ToString();

                    // The total is rendered as HTML with the total label placed before the price,
                    // then converted by `FromHtml`.
                    reserveView.TotalPrice.TextFormatted = new Price(reserve.TotalReservePrice()).ToHtmlStringBefore(_context.Resources.GetString(Resource.String.DrugsReserve_Total)).FromHtml();
                    break;
                // The show-more row needs no data.
                default:
                    break;
            }
        }

        /// <summary>
        /// No extra row is added: when the flag is set, the show-more row takes the last reserve's
        /// position and that reserve's data is not bound.
        /// </summary>
        public override int ItemCount => _reservesHistory.Count;

        /// <summary>
        /// The position is used directly as the index into `_reservesHistory`.
        /// </summary>
        private void OnItemClick(int position)
        {
            ItemClick?.Invoke(this, _reservesHistory[position]);
        }

        private void OnShowAllClick()
        {
            ShowAllClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns 1 only for the last position, and only when the constructor found exactly four
        /// ended reserves.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (_hasMoreToShow && _reservesHistory.Count - 1 == position) // if there are more (`hasMoreToShow`) than show only 4 and we've reached last item in adapter
                return 1; // Show a view 'Show more'
            return 0;
        }

        public class ReserveInfoView : RecyclerView.ViewHolder
        {
            public TextView PharmacyName { get; set; }
            public TextView ReserveCode { get; set; }
            public TextView PharmacyAddress { get; set; }
            public TextView PharmacySchedule { get; set; }
            public TextView ReserveDate { get; set; }
            public ReserveStatusView ReserveStatusView { get; set; }
            public TextView ReserveStatus { get; set; }
            public TextView DrugCount { get; set; }
            public TextView TotalPrice { get; set; }

            /// <summary>
            /// The listener receives `AdapterPosition` read at click time.
            /// </summary>
            public ReserveInfoView(View view, Action<int> viewListener) : base(view)
            {
                view.Click += (sender, e) => viewListener(base.AdapterPosition);
            }
        }

        public class ShowMoreViewHolder : RecyclerView.ViewHolder
        {
            /// <summary>
            /// This click carries no position; only `ShowAllClick` is raised.
            /// </summary>
            public ShowMoreViewHolder(View view, Action viewListener) : base(view)
            {
                view.Click += (sender, e) => viewListener();
            }
        }
    }
}
