/*
 * Specialises the pharmacy-and-rests list for the nearby screen by replacing only its header row.
 * The header row gets its own layout, and its text is built from the rest and pharmacy counts with
 * declined nouns, plus the medicine, dosage and user town. Other row types and binding go to the
 * base adapter. Item count and view types are recomputed from `HeaderRowsCount` and
 * `PharmaciesCount`.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes.ViewHolders;
using Velrevel.shared;
using Velrevel.shared.Classes;
using static Velrevel.shared.Enums;

namespace Velrevel.droid.Classes.Adapters
{
    public class NearbyPharmaciesAndRestsRecyclerAdapter : PharmaciesAndRestsRecyclerAdapter
    {
        public NearbyPharmaciesAndRestsRecyclerAdapter(Context context, string medicineHeader, string dosageTitle,
            int dosagesCount, Dictionary<Pharmacy, List<Rest>> pharmaciesAndRests, Region region, string userTown) :
            base(context, medicineHeader, dosageTitle, dosagesCount, pharmaciesAndRests, region, userTown)
        { }

        /// <summary>
        /// Only the list header gets the nearby layout; every other view type is created by the
        /// base adapter.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case (int)PharmaciesListViewType.ListHeader:
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.pharmancieslistitem_nearby, parent, false);
                    return new NearbyListHeaderViewHolder(view)
                    {
                        Text = view.FindViewById<TextView>(Resource.Id.text),
                        Detail = view.FindViewById<TextView>(Resource.Id.text2),
                        MedicineHeader = view.FindViewById<TextView>(Resource.Id.pharmancieslistitem_medicine_header),
                        MedicineDosage = view.FindViewById<TextView>(Resource.Id.pharmancieslistitem_medicine_dosage)
                    };
                default:
                    return base.OnCreateViewHolder(parent, viewType);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewType = GetItemViewType(position);
            switch (viewType)
            {
                case (int)PharmaciesListViewType.ListHeader:
                    var listHeaderHolder = holder as NearbyListHeaderViewHolder;
                    // The header sentence is built in pieces: the rest count, a rest noun in the
                    // form `GetDeclension` picks, the in-pharmacies phrase, then the pharmacy
                    // count with its noun. With 5 rests and 3 pharmacies it reads "5", a space,
                    // the rest noun, a space, the phrase, " 3 " and the pharmacy noun. If another
                    // declension value comes back, the noun is left out.
                    listHeaderHolder.Text.Text = _restsCount.ToString();
                    switch (_restsCount.GetDeclension())
                    {
                        case Declension.Nominativ:
                            listHeaderHolder.Text.Text += " " + _context.GetString(Resource.String.Main_NearbyHeader_Rest_Nominativ) + " ";
                            break;
                        case Declension.Genetiv:
                            listHeaderHolder.Text.Text += " " + _context.GetString(Resource.String.Main_NearbyHeader_Rest_Genetiv) + " ";
                            break;
                        case Declension.Plural:
                            listHeaderHolder.Text.Text += " " + _context.GetString(Resource.String.Main_NearbyHeader_Rest_Plural) + " ";
                            break;
                        default:
                            break;
                    }
                    listHeaderHolder.Text.Text += _context.GetString(Resource.String.Main_NearbyHeader_InPharmacies);
                    switch (PharmaciesCount.GetDeclension())
                    {
                        case Declension.Nominativ:
                            listHeaderHolder.Text.Text += string.Format(" {0} {1}", PharmaciesCount, _context.GetString(Resource.String.Main_NearbyHeader_Pharmacy_Nominativ));
                            break;
                        case Declension.Genetiv:
                        // Genetiv and Plural share the genitive pharmacy string, so pharmacies
                        // have only two noun forms here.
                        case Declension.Plural:
                            listHeaderHolder.Text.Text += string.Format(" {0} {1}", PharmaciesCount, _context.GetString(Resource.String.Main_NearbyHeader_Pharmacy_Genetiv));
                            break;
                        default:
                            break;
                    }
                    listHeaderHolder.MedicineHeader.Text = _medicineHeader;
                    // The dosage line is hidden when there are no dosages. Otherwise it shows the
                    // chosen title, or `allDosages` when that title is blank.
                    if (_dosagesCount == 0)
                    {
                        listHeaderHolder.MedicineDosage.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        listHeaderHolder.MedicineDosage.Text = string.IsNullOrWhiteSpace(_dosageTitle) ? allDosages : _dosageTitle;
                    }
                    listHeaderHolder.Detail.Text = _userTown;
                    break;
                default:
                    base.OnBindViewHolder(holder, position);
                    break;
            }
        }

        /// <summary>
        /// With no actual entries the list is empty, header rows included; otherwise it has the
        /// header rows plus one row per pharmacy.
        /// </summary>
        public override int ItemCount => _pharmaciesAndRestsActual.Count > 0 ? HeaderRowsCount + PharmaciesCount : 0;

        /// <summary>
        /// Positions 0 and 1 are fixed, and pharmacy rows start at `HeaderRowsCount`. Example: with
        /// `HeaderRowsCount` 2 and 3 pharmacies, positions 2 to 4 are pharmacy rows, matching an
        /// `ItemCount` of 5. Any other position yields -1, which `OnCreateViewHolder` hands to the
        /// base adapter.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            switch (position)
            {
                case 0:
                    return (int)PharmaciesListViewType.ListHeader;
                case 1:
                    return (int)PharmaciesListViewType.SortAndFilter;
                default:
                    var firstPharmacyPosition = HeaderRowsCount;
                    if (position >= firstPharmacyPosition && position < firstPharmacyPosition + PharmaciesCount)
                    {
                        return (int)PharmaciesListViewType.PharmacyAndRests;
                    }

                    return -1;
            }
        }
    }
}
