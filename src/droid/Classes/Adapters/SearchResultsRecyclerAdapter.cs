/*
 * Builds a flat list of row objects from a query and some medicine items. The list holds a header
 * with a localized message, one row per medicine, and a last row offering to search the query in
 * pharmacies. Each row's enum type doubles as its view type, so creation, binding and click
 * handling all read the same list by position. A medicine tap raises MedicineItemClick with that
 * item, and the last row's button raises QueryClick with the query text.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Velrevel.droid.Classes.ViewHolders;
using Velrevel.shared;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Classes.Adapters
{
    public class SearchResultsRecyclerAdapter : RecyclerView.Adapter
    {
        protected Context _context;
        public event EventHandler<MedicineItem> MedicineItemClick;
        public event EventHandler<string> QueryClick;

        private List<SearchResultsObject> _searchResultsObjects = new List<SearchResultsObject>();

        /// <summary>
        /// A row is either text-based (the header, or the search row holding the query) or holds a
        /// medicine item. The member not set stays null.
        /// </summary>
        private class SearchResultsObject
        {
            public SearchResultsObjectType Type { get; private set; }
            public string Text { get; private set; }
            public MedicineItem MedicineItem { get; private set; }

            public SearchResultsObject(SearchResultsObjectType type, string text)
            {
                Type = type;
                Text = text;
            }

            public SearchResultsObject(MedicineItem medicineItem)
            {
                Type = SearchResultsObjectType.Medicine;
                MedicineItem = medicineItem;
            }

            public enum SearchResultsObjectType
            {
                SectionHeader,
                Medicine,
                SearchInPharmacies
            }
        }

        /// <summary>
        /// Example: 3 medicines give 5 rows, with the header at 0, the medicines at 1 to 3, and the
        /// search row at 4. An empty list gives just the header and the search row.
        /// </summary>
        public SearchResultsRecyclerAdapter(Context context, string query, List<MedicineItem> medicineItems)
        {
            _context = context;

            _searchResultsObjects.Add(new SearchResultsObject(SearchResultsObject.SearchResultsObjectType.SectionHeader, _context.Resources.GetString(Resource.String.search_results_msg)));
            for (int i = 0; i < medicineItems.Count; i++)
            {
                _searchResultsObjects.Add(new SearchResultsObject(medicineItems[i]));
            }
            _searchResultsObjects.Add(new SearchResultsObject(SearchResultsObject.SearchResultsObjectType.SearchInPharmacies, query));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch ((SearchResultsObject.SearchResultsObjectType)viewType)
            {
                case SearchResultsObject.SearchResultsObjectType.SectionHeader:
                    View viewSectionHeader = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.default_row_view_section_header, parent, false);
                    TextView textViewSectionHeader = viewSectionHeader.FindViewById<TextView>(Resource.Id.medicine_in_search_smg_view_text);

                    // The header holder gets no click callback.
                    return new DefaultViewHolder(viewSectionHeader) { Text = textViewSectionHeader };

                // The default label shares the medicine case, so any unmatched view type gets a
                // medicine row.
                default:
                case SearchResultsObject.SearchResultsObjectType.Medicine:
                    View viewMedicine = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.medicine_in_search_smg_view, parent, false);
                    TextView textViewMedicine = viewMedicine.FindViewById<TextView>(Resource.Id.medicine_in_search_smg_view_text);

                    return new DefaultViewHolder(viewMedicine, OnMedicineItemClick) { Text = textViewMedicine };

                case SearchResultsObject.SearchResultsObjectType.SearchInPharmacies:
                    View viewSearchInPharmacies = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.search_in_pharmacies_row_view, parent, false);
                    TextView textViewSearchInPharmacies = viewSearchInPharmacies.FindViewById<TextView>(Resource.Id.search_in_pharmacies_row_view_button_hint);
                    Button buttonSearchInPharmacies = viewSearchInPharmacies.FindViewById<Button>(Resource.Id.search_in_pharmacies_row_view_button);

                    // The button, not the whole row, carries OnSearchInPharmaciesClick.
                    return new WideButtonRowViewHolder(viewSearchInPharmacies, buttonSearchInPharmacies, OnSearchInPharmaciesClick) { ButtonHint = textViewSearchInPharmacies };
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Rows carry no offset, so the adapter position indexes the list directly.
            SearchResultsObject searchResultsObject = _searchResultsObjects[position];

            switch (searchResultsObject.Type)
            {
                case SearchResultsObject.SearchResultsObjectType.SectionHeader:
                    (holder as DefaultViewHolder).Text.Text = searchResultsObject.Text;
                    break;

                case SearchResultsObject.SearchResultsObjectType.Medicine:
                    (holder as DefaultViewHolder).Text.Text = searchResultsObject.MedicineItem.MedicineName;
                    break;

                // The query is HTML-encoded before it is placed inside the font markup, so
                // characters like < or & show as typed and do not break the markup.
                case SearchResultsObject.SearchResultsObjectType.SearchInPharmacies:
                    (holder as WideButtonRowViewHolder).ButtonHint.TextFormatted = (_context.Resources.GetString(Resource.String.search_in_pharmacies_hint) + " <font color=#F5A623>" + System.Net.WebUtility.HtmlEncode(searchResultsObject.Text) + "</font>").FromHtml();
                    break;
            }
        }

        public override int ItemCount
        {
            get { return _searchResultsObjects.Count; }
        }

        /// <summary>
        /// Reads MedicineItem from the row at the tapped position. Only medicine holders are given
        /// this callback.
        /// </summary>
        void OnMedicineItemClick(int position)
        {
            SearchResultsObject searchResultsObject = _searchResultsObjects[position];
            MedicineItemClick?.Invoke(this, searchResultsObject.MedicineItem);
        }

        /// <summary>
        /// Raises QueryClick with the row's Text, which for this row type is the query given to the
        /// constructor.
        /// </summary>
        void OnSearchInPharmaciesClick(int position)
        {
            SearchResultsObject searchResultsObject = _searchResultsObjects[position];
            QueryClick?.Invoke(this, searchResultsObject.Text);
        }

        /// <summary>
        /// The enum value is cast to int here, and OnCreateViewHolder casts it back.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return (int)_searchResultsObjects[position].Type;
        }
    }
}
