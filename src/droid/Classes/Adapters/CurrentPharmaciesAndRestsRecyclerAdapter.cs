/*
 * Feeds a RecyclerView of pharmacies stocking a medicine in the user's town, followed by a section
 * of nearby towns. Rows run in this order: the base class's header rows (position 0 is the summary
 * header, 1 the hint), one row per pharmacy, a single nearby-towns header, then one row per nearby
 * town. GetItemViewType maps a position to its kind; OnCreateViewHolder and OnBindViewHolder
 * handle the header and town kinds and pass the rest to the base adapter. Taps on the town,
 * address, dosage and nearby-town rows are raised as the four public events, which do nothing
 * unless subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes.Helpers;
using Velrevel.droid.Classes.ViewHolders;
using Velrevel.shared;
using Velrevel.shared.Classes;
using static Velrevel.shared.Enums;

namespace Velrevel.droid.Classes.Adapters
{
    public class CurrentPharmaciesAndRestsRecyclerAdapter : PharmaciesAndRestsRecyclerAdapter
    {
        /// <summary>
        /// Exactly one row, the nearby-towns header, separates the pharmacy rows from the
        /// nearby-town rows; NearbyTownPosition subtracts it.
        /// </summary>
        public const int NearbyTownsHeaderRowsCount = 1;
        private const int PharmaciesAndRestsHeaderRowsCount = HeaderRowsCount;

        private readonly string
            _userAddress;

        /// <summary>
        /// Names and infos come from the same dictionary's Keys and Values, whose enumeration
        /// orders match, so index i in both lists is the same town; the count is fixed at
        /// construction.
        /// </summary>
        private readonly List<string> _nearbyTownNames;
        private readonly List<NearbyTownInfo> _nearbyTownInfos;
        private readonly int _nearbyTownsCount;

        /// <summary>
        /// Header captions for the dosage link, loaded once: one for when no dosage is chosen yet,
        /// the other for when one is.
        /// </summary>
        private readonly string toChooseTheDosage;
        private readonly string toChangeTheDosage;

        #region Events
        public event EventHandler UserTownClick;
        public event EventHandler UserAddressClick;
        public event EventHandler DosagesClick;
        public event EventHandler<string> NearbyTownClick;
        #endregion

        public CurrentPharmaciesAndRestsRecyclerAdapter(Context context, string medicineHeader, string dosageTitle, int dosagesCount, Dictionary<Pharmacy, List<Rest>> pharmaciesAndRests, Region region, string userTown, string userAddress, Dictionary<string, NearbyTownInfo> nearbyTownNameToInfo) :
        base(context, medicineHeader, dosageTitle, dosagesCount, pharmaciesAndRests, region, userTown)
        {
            _userAddress = userAddress;
            _nearbyTownNames = nearbyTownNameToInfo.Keys.ToList();
            _nearbyTownInfos = nearbyTownNameToInfo.Values.ToList();
            _nearbyTownsCount = _nearbyTownNames.Count;
            toChooseTheDosage = _context.Resources.GetString(Resource.String.choose_the_dosage);
            toChangeTheDosage = _context.Resources.GetString(Resource.String.change_the_dosage);
        }

        #region Creating ViewHolders
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case (int)CustomRowType.Header:
                    View headerView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CurrentPharmaciesAndRestsHeader, parent, false);

                    var medicineLayout = headerView.FindViewById<LinearLayout>(Resource.Id.medicine_layout);
                    var addressLayout = headerView.FindViewById<LinearLayout>(Resource.Id.address_layout);
                    var actionLayout = headerView.FindViewById<LinearLayout>(Resource.Id.action_layout);

                    var text = headerView.FindViewById<TextView>(Resource.Id.text);
                    var medicineHeader = headerView.FindViewById<TextView>(Resource.Id.medicine_header);
                    var chooseDosage = headerView.FindViewById<TextView>(Resource.Id.choose_dosage);

                    var town = headerView.FindViewById<TextView>(Resource.Id.town);
                    var detail = headerView.FindViewById<TextView>(Resource.Id.detail);
                    var changeAddress = headerView.FindViewById<TextView>(Resource.Id.change_address);
                    var addressHint = headerView.FindViewById<TextView>(Resource.Id.address_hint);
                    var medicineDosage = headerView.FindViewById<TextView>(Resource.Id.medicine_dosage);
                    var actionDescription = headerView.FindViewById<TextView>(Resource.Id.action_description);

                    // The town and address callbacks are handed to the header holder at
                    // construction; the dosage callback is attached separately below.
                    var holder = new ListHeaderViewHolder(headerView, medicineLayout, actionLayout, addressLayout, addressHint, OnTownClick, OnAddressClick)
                    {
                        Text = text,
                        Detail = detail,

                        MedicineHeader = medicineHeader,
                        MedicineDosage = medicineDosage,
                        ChooseDosage = chooseDosage,

                        Address = town,
                        ActionDescription = actionDescription,
                        ChangeAddress = changeAddress
                    };

                    // The medicine line gets a tap listener only when there are dosages to choose
                    // from; with none, tapping it raises nothing.
                    if (_dosagesCount > 0)
                    {
                        holder.SetMedicineLayoutListener(OnDosagesClick);
                    }
                    return holder;
                case (int)CustomRowType.NearbyTownHeader:
                    // The nearby-towns header reuses the simple text row layout and, unlike the
                    // town rows below, gets no click handler.
                    View nearbyTownHeaderView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.MedicinesInPharmacyItem, parent, false);
                    TextView nearbyTownHeaderText = nearbyTownHeaderView.FindViewById<TextView>(Resource.Id.medicine_name);
                    return new DefaultViewHolder(nearbyTownHeaderView) {Text = nearbyTownHeaderText};
                case (int)CustomRowType.NearbyTown:
                    View nearbyTownView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.MedicinesInPharmacyItem, parent, false);
                    TextView nearbyTownText = nearbyTownView.FindViewById<TextView>(Resource.Id.medicine_name);
                    return new DefaultViewHolder(nearbyTownView, OnNearbyTownClick) {Text = nearbyTownText};
                default:
                    return base.OnCreateViewHolder(parent, viewType);
            }
        }
        #endregion

        #region Filling ViewHolders
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            int viewType = GetItemViewType(position);

            switch (viewType)
            {
                case (int)CustomRowType.Header:
                    var listHeaderViewHolder = holder as ListHeaderViewHolder;

                    // The summary is built up in place: the rest count plus the noun form
                    // GetDeclension picks, the "watching in" text, then the pharmacy count plus
                    // its form; Genetiv and Plural share one pharmacy word.
                    listHeaderViewHolder.Text.Text = _restsCount.ToString();
                    switch (_restsCount.GetDeclension())
                    {
                        case Declension.Nominativ:
                            listHeaderViewHolder.Text.Text += " " + _context.GetString(Resource.String.medicine_name) + " ";
                            break;
                        case Declension.Genetiv:
                            listHeaderViewHolder.Text.Text += " " + _context.GetString(Resource.String.medicines) + " ";
                            break;
                        case Declension.Plural:
                            listHeaderViewHolder.Text.Text += " " + _context.GetString(Resource.String.medicines_plural) + " ";
                            break;
                    }
                    listHeaderViewHolder.Text.Text += _context.GetString(Resource.String.watching_in);
                    switch (PharmaciesCount.GetDeclension())
                    {
                        case Declension.Nominativ:
                            listHeaderViewHolder.Text.Text += $" {PharmaciesCount} {_context.GetString(Resource.String.pharmacies_nominativ)}";
                            break;
                        case Declension.Genetiv:
                        case Declension.Plural:
                            listHeaderViewHolder.Text.Text += $" {PharmaciesCount} {_context.GetString(Resource.String.pharmacies)}";
                            break;
                    }
                    listHeaderViewHolder.MedicineHeader.Text = _medicineHeader;
                    // There are three dosage states. No dosages hides both dosage views. Dosages
                    // without a chosen title show the all-dosages label with the choose caption. A
                    // chosen title is shown with the change caption. A whitespace-only title
                    // counts as none chosen.
                    if (_dosagesCount == 0)
                    {
                        listHeaderViewHolder.MedicineDosage.Visibility = ViewStates.Gone;
                        listHeaderViewHolder.ChooseDosage.Visibility = ViewStates.Gone;
                    }
                    else if (string.IsNullOrWhiteSpace(_dosageTitle))
                    {
                        listHeaderViewHolder.MedicineDosage.Text = allDosages;
                        listHeaderViewHolder.ChooseDosage.Text = toChooseTheDosage;
                    }
                    else
                    {
                        listHeaderViewHolder.MedicineDosage.Text = _dosageTitle;
                        listHeaderViewHolder.ChooseDosage.Text = toChangeTheDosage;
                    }

                    listHeaderViewHolder.Detail.Text = _userTown;
                    listHeaderViewHolder.ActionDescription.Text = _context.GetString(Resource.String.change_town);
                    // Without a saved address the row prompts to pick one and shows the hint
                    // asking for a more precise choice; with one, the address is shown with a
                    // change link.
                    if (string.IsNullOrEmpty(_userAddress))
                    {
                        listHeaderViewHolder.Address.Text = _context.Resources.GetString(Resource.String.choose_the_pharmacy_address);
                        listHeaderViewHolder.ChangeAddress.Text = _context.GetString(Resource.String.add_address);
                        listHeaderViewHolder.AddressHint.Visibility = ViewStates.Visible;
                        listHeaderViewHolder.AddressHint.Text = _context.GetString(Resource.String.choose_the_dosage_more_precisely);
                    }
                    else
                    {
                        listHeaderViewHolder.Address.Text = _userAddress;
                        listHeaderViewHolder.ChangeAddress.Text = _context.GetString(Resource.String.change_address);
                    }

                    break;
                // The section title says whether any nearby towns were found, so this row is shown
                // even when the town list is empty.
                case (int)CustomRowType.NearbyTownHeader:
                    (holder as DefaultViewHolder).Text.Text = _nearbyTownsCount > 0
                        ? _context.GetString(Resource.String.nearby_towns)
                        : _context.GetString(Resource.String.nothing_with_nearby_towns);
                    break;
                case (int)CustomRowType.NearbyTown:
                    var viewHolder = holder as DefaultViewHolder;
                    // Turns the adapter position into an index into _nearbyTownInfos; the click
                    // handler uses the same conversion, so the name it reports matches the row
                    // shown.
                    int nearbyTownPosition = NearbyTownPosition(position);
                    NearbyTownInfo nearbyTownInfo =
                        _nearbyTownInfos[nearbyTownPosition];

                    viewHolder.Text.Text = nearbyTownInfo.TownName;

                    // The town row reads as the name, then the pharmacy count with its declined
                    // word in brackets, a bullet, and the distance formatted with the kilometers
                    // and meters strings.
                    int pharmaciesCount = nearbyTownInfo.PharmaciesAndRests.Count;

                    switch (pharmaciesCount.GetDeclension())
                    {
                        case Declension.Nominativ:
                            viewHolder.Text.Text += $" ({pharmaciesCount} {_context.GetString(Resource.String.pharmacy_nominativ)})";
                            break;
                        case Declension.Genetiv:
                            viewHolder.Text.Text += $" ({pharmaciesCount} {_context.GetString(Resource.String.pharmacies_genetiv)})";
                            break;
                        case Declension.Plural:
                            viewHolder.Text.Text += $" ({pharmaciesCount} {_context.GetString(Resource.String.pharmacies_plural)})";
                            break;
                    }

                    viewHolder.Text.Text +=
                        $" • {nearbyTownInfo.Distance.DistanceStringRepresentation(kilometers, meters)}";

                    break;
                default:
                    base.OnBindViewHolder(holder, position);
                    break;
            }
        }
        #endregion

        #region Inherited
        public override int ItemCount
        {
            get
            {
                // The list is empty only when there are no pharmacies, no nearby towns and
                // _dosageTitle is null; an empty but non-null title still yields the header rows
                // and the nearby-towns header.
                if (_pharmaciesAndRestsActual.Count <= 0 && _nearbyTownsCount <= 0 && _dosageTitle == null)
                {
                    return 0;
                }

                // Example: with HeaderRowsCount 2, 3 pharmacies and 4 nearby towns, this is 2 + 3
                // + 1 + 4 = 10 rows.
                return PharmaciesAndRestsHeaderRowsCount + PharmaciesCount + NearbyTownsHeaderRowsCount + _nearbyTownsCount;
            }
        }

        public override int GetItemViewType(int position)
        {
            // Positions 0 and 1 are matched as the header and the hint before any of the range
            // tests below.
            switch (position)
            {
                case 0:
                    return (int)CustomRowType.Header;
                case 1:
                    return (int)CustomRowType.Hint;
                default:
                    // Continuing the 10-row example: positions 2–4 are pharmacies, 5 is the
                    // nearby-towns header and 6–9 are nearby towns. Every position past the header
                    // counts as a nearby town, so ItemCount is what bounds the town rows.
                    if (position >= PharmaciesAndRestsHeaderRowsCount && position <
                        PharmaciesAndRestsHeaderRowsCount + PharmaciesCount)
                    {
                        return (int)CustomRowType.Pharmacy;
                    }

                    if (position == PharmaciesAndRestsHeaderRowsCount + PharmaciesCount)
                    {
                        return (int)CustomRowType.NearbyTownHeader;
                    }

                    if (position > PharmaciesAndRestsHeaderRowsCount + PharmaciesCount)
                    {
                        return (int)CustomRowType.NearbyTown;
                    }
                    break;
            }

            return -1;
        }

        /// <summary>
        /// The base adapter's change-address request is routed to the same UserAddressClick event
        /// that the header's address row raises.
        /// </summary>
        protected override void ChangeAddress()
        {
            OnAddressClick();
        }
        #endregion

        #region Events
        /// <summary>
        /// Header callbacks raise the public events with empty arguments; each does nothing when no
        /// handler is subscribed.
        /// </summary>
        private void OnTownClick()
        {
            UserTownClick?.Invoke(this, EventArgs.Empty);
        }

        private void OnAddressClick()
        {
            UserAddressClick?.Invoke(this, EventArgs.Empty);
        }

        private void OnDosagesClick()
        {
            DosagesClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The event carries the tapped town's name, which was its key in the constructor's
        /// dictionary.
        /// </summary>
        private void OnNearbyTownClick(int position)
        {
            NearbyTownClick?.Invoke(this, _nearbyTownNames[NearbyTownPosition(position)]);
        }
        #endregion

        /// <summary>
        /// Subtracts the pharmacy rows and the single nearby-towns header from the index
        /// PharmacyPosition gives for the same position.
        /// </summary>
        private int NearbyTownPosition(int position)
        {
            return PharmacyPosition(position) - PharmaciesCount - NearbyTownsHeaderRowsCount;
        }
    }
}
