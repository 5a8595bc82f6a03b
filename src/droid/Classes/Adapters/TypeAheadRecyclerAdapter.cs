/*
 * Drives the search type-ahead list, a flat list of rows each tagged with a TypeAheadObject type
 * that doubles as the RecyclerView view type. Each of the four Load methods replaces the whole
 * list for its mode: recent searches; found recents plus suggestions plus a pharmacies query; a
 * spelling hint plus a pharmacies query; or the query alone. None of them notifies the
 * RecyclerView. Taps are routed by row type to QueryClick, MedicineItemClick or
 * PharmaciesQueryClick. The remove button on recent rows deletes the item from the server history,
 * from the list and from the saved preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes.ViewHolders;
using Velrevel.shared;
using Velrevel.shared.Classes;
using Velrevel.shared.ListObjects;

namespace Velrevel.droid.Classes.Adapters
{
    public class TypeAheadRecyclerAdapter : RecyclerView.Adapter
    {
        private List<TypeAheadObject> _typeAheadObjects = new List<TypeAheadObject>();
        /// <summary>
        /// Holds the recents the list was last loaded with, and is what gets written back to
        /// preferences after a removal. Only LoadRecents sets it, and only LoadRecents creates rows
        /// that have a remove button.
        /// </summary>
        private List<MedicineItem> _recents = new List<MedicineItem>();
        private readonly Context _context;
        private readonly string _didYouMean;

        #region Events
        /// <summary>
        /// QueryClick carries text to search for, MedicineItemClick a chosen medicine, and
        /// PharmaciesQueryClick the text to find pharmacies for.
        /// </summary>
        public event EventHandler<string> QueryClick;
        public event EventHandler<MedicineItem> MedicineItemClick;
        public event EventHandler<string> PharmaciesQueryClick;
        #endregion

        public TypeAheadRecyclerAdapter(Context context)
        {
            _context = context;
            _didYouMean = _context.Resources.GetString(Resource.String.did_you_mean);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case (int)TypeAheadObject.TypeAheadObjectType.RecentMedicineItem:
                    View removableView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.TypeAheadItemLayout, parent, false);

                    TextView removableText = removableView.FindViewById<TextView>(Resource.Id.medicine_name);
                    ImageButton removableButton = removableView.FindViewById<ImageButton>(Resource.Id.remove_button);

                    return new RemovableViewHolder(removableView, OnItemClick, removableButton, OnRemoveButtonClick) {Text = removableText};

                case (int)TypeAheadObject.TypeAheadObjectType.FoundRecentMedicineItem:
                    View foundRecentView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.NearbyPharmacy, parent, false);
                    TextView foundRecentText = foundRecentView.FindViewById<TextView>(Resource.Id.medicine_name);
                    return new DefaultViewHolder(foundRecentView, OnItemClick) {Text = foundRecentText};

                // Unknown view types fall into this suggestion layout. The Hint and
                // PharmaciesQuery labels below still match their own values, because a C# switch
                // picks cases by value, not by order. In this layout the pin icon is swapped for a
                // location icon.
                case (int)TypeAheadObject.TypeAheadObjectType.SuggestedMedicineItem:
                default:
                    View foundView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.NearbyPharmacy, parent, false);
					foundView.FindViewById<ImageView>(Resource.Id.map_pin).SetImageResource(Resource.Drawable.ic_my_location_black_24dp);
                    TextView foundText = foundView.FindViewById<TextView>(Resource.Id.medicine_name);
                    return new DefaultViewHolder(foundView, OnItemClick) {Text = foundText};

                case (int)TypeAheadObject.TypeAheadObjectType.Hint:
                    View hintView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.MedicinesInPharmacyItem, parent, false);
					TextView hintText = hintView.FindViewById<TextView>(Resource.Id.medicine_name);
                    return new DefaultViewHolder(hintView, OnItemClick) {Text = hintText};

                case (int)TypeAheadObject.TypeAheadObjectType.PharmaciesQuery:
                    View pharmaciesQueryView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.WideButtonWithHintRow, parent, false);
                    TextView hint = pharmaciesQueryView.FindViewById<TextView>(Resource.Id.hint);
                    Button pharmaciesQueryButton = pharmaciesQueryView.FindViewById<Button>(Resource.Id.wide_button);

                    return new WideButtonRowViewHolder(pharmaciesQueryView, pharmaciesQueryButton, OnItemClick) {ButtonHint = hint};
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // A position outside the list leaves the holder unbound.
            TypeAheadObject item = _typeAheadObjects.ElementAtOrDefault(position);

            if (item == null)
            {
                return;
            }

            switch (item.Type)
            {
                // The hint row shows the localized "did you mean" prefix and the suggested text in
                // two differently coloured font runs, with the suggestion bold and italic.
                case TypeAheadObject.TypeAheadObjectType.Hint:
                    (holder as DefaultViewHolder).Text.TextFormatted = TExtensions.FromHtml($"<font color=#E51C23>{_didYouMean}</font> <font color=#428BD3><b><i>{item.Text}</i></b></font>");
                    break;
                case TypeAheadObject.TypeAheadObjectType.RecentMedicineItem:
                    (holder as RemovableViewHolder).Text.Text = item.MedicineItem.MedicineName;
                    break;
                case TypeAheadObject.TypeAheadObjectType.FoundRecentMedicineItem:
                    (holder as DefaultViewHolder).Text.Text = item.MedicineItem.MedicineName;
					break;
                case TypeAheadObject.TypeAheadObjectType.SuggestedMedicineItem:
                    (holder as DefaultViewHolder).Text.Text = item.MedicineItem.MedicineName;
                    break;
                // The query text is HTML-encoded before going into the coloured span, so
                // characters such as < show literally instead of being read as markup.
                case TypeAheadObject.TypeAheadObjectType.PharmaciesQuery:
                    (holder as WideButtonRowViewHolder).ButtonHint.TextFormatted = TExtensions.FromHtml(_context.Resources.GetString(Resource.String.nearest_pharmacies_with) + " <font color=#F5A623>" + System.Net.WebUtility.HtmlEncode(item.Text) + "</font>");
                    break;
            }
        }

        public override int ItemCount => _typeAheadObjects.Count;

        /// <summary>
        /// Uses the same lookup as binding, so a position past the end of the list is ignored
        /// instead of throwing.
        /// </summary>
        private void OnItemClick(int position)
        {
            TypeAheadObject item = _typeAheadObjects.ElementAtOrDefault(position);

            if (item == null)
            {
                return;
            }

            switch (item.Type)
            {
                case TypeAheadObject.TypeAheadObjectType.Hint:
                    QueryClick?.Invoke(this, item.Text);
                    break;
                // A recent entry without a MedicineId is run again as a text search by its name;
                // with an id, the medicine is opened directly.
                case TypeAheadObject.TypeAheadObjectType.RecentMedicineItem:
                case TypeAheadObject.TypeAheadObjectType.FoundRecentMedicineItem:
					if (string.IsNullOrWhiteSpace(item.MedicineItem.MedicineId))
                    {
                        QueryClick?.Invoke(this, item.MedicineItem.MedicineName);
					}
                    else
                    {
                        MedicineItemClick?.Invoke(this, item.MedicineItem);
					}
                    break;
                case TypeAheadObject.TypeAheadObjectType.SuggestedMedicineItem:
					MedicineItemClick?.Invoke(this, item.MedicineItem);
					break;
                case TypeAheadObject.TypeAheadObjectType.PharmaciesQuery:
                    PharmaciesQueryClick?.Invoke(this, item.Text);
                    break;
            }
        }

        /// <summary>
        /// The server call's exceptions are caught and tracked, and the local removal below runs
        /// whether or not that call succeeded or a user profile exists.
        /// </summary>
        private async void OnRemoveButtonClick(int position)
        {
            TypeAheadObject correspondingObject = _typeAheadObjects.ElementAtOrDefault(position);

            if (correspondingObject == null)
            {
                return;
            }

            MedicineItem recent = correspondingObject.MedicineItem;

            //remove from History
			var pref = Android.App.Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            // The server history is touched only when a user profile is saved, and its Id goes
            // with the request; the URL names the item by MedicineId, or by its name when it has
            // none.
            UserProfile user = UserProfile.Load(pref);
			if (user != null)
            {
				try
                {
                    string url = string.IsNullOrWhiteSpace(recent.MedicineId) ? VelrevelUrlBuilder.RemoveFromSearchGoodsHistory(recent.MedicineName) : VelrevelUrlBuilder.RemoveFromSearchGoodsHistory(recent.MedicineId);
					await AndroidUrlBuilder.FetchWebRequestAsync(_context, url, user.Id);
                }
                catch (Exception ex)
                {
                    GAService.GetGASInstance().TrackAppException("Removing from History " + recent?.ToString(), ex);
                }
			}

            // Runs after the await, so the position captured at click time may no longer match if
            // the list was reloaded meanwhile; the row is looked up again and only notified when it
            // is still there.
            _recents.Remove(recent);
            position = _typeAheadObjects.IndexOf(correspondingObject);
            if (_typeAheadObjects.Remove(correspondingObject))
            {
                NotifyItemRemoved(position);
            }
            
            // The shortened recents list replaces the saved JSON under recentMs; Apply writes the
            // change in the background.
            var editor = pref.Edit();
            editor.PutString("recentMs", Newtonsoft.Json.JsonConvert.SerializeObject(_recents));
            editor.Apply();

            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.DeleteSearchHistoryItem, recent.MedicineName);
        }

        /// <summary>
        /// Unlike binding and clicks, this indexes directly and throws for a position outside the
        /// list.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return (int)_typeAheadObjects[position].Type;
        }

        public void LoadRecents(List<MedicineItem> recents)
        {
            // Copies the input, so later additions or removals in the caller's list do not reach
            // the adapter.
            _recents = new List<MedicineItem>(recents);

            List<TypeAheadObject> recentMedicineItems = new List<TypeAheadObject>();

            for (int i = 0; i < _recents.Count; i++)
            {
                recentMedicineItems.Add(new TypeAheadObject(TypeAheadObject.TypeAheadObjectType.RecentMedicineItem, _recents[i]));
            }

            _typeAheadObjects = new List<TypeAheadObject>(recentMedicineItems);
        }

        public void LoadSuggestions(List<MedicineItem> foundRecents, List<MedicineItem> suggestions, string pharmaciesQuery)
        {
            List<MedicineItem> foundRecentsCopy = new List<MedicineItem>(foundRecents);
            List<MedicineItem> suggestionsCopy = new List<MedicineItem>(suggestions);
            List<TypeAheadObject> typeAheadObjects = new List<TypeAheadObject>();

            for (int i = 0; i < foundRecentsCopy.Count; i++)
            {
                typeAheadObjects.Add(new TypeAheadObject(TypeAheadObject.TypeAheadObjectType.FoundRecentMedicineItem, foundRecentsCopy[i]));
            }

            for (int i = 0; i < suggestionsCopy.Count; i++)
            {
                typeAheadObjects.Add(new TypeAheadObject(TypeAheadObject.TypeAheadObjectType.SuggestedMedicineItem, suggestionsCopy[i]));
            }

            // The pharmacies query row always ends the list, even when both lists are empty.
            // Example: 2 found recents and 3 suggestions give rows 0–1 as found recents, 2–4 as
            // suggestions and 5 as the query.
            typeAheadObjects.Add(new TypeAheadObject(TypeAheadObject.TypeAheadObjectType.PharmaciesQuery, pharmaciesQuery));
            _typeAheadObjects = new List<TypeAheadObject>(typeAheadObjects);
        }

        public void LoadHintAndPharmaciesQuery(string hint, string pharmaciesQuery)
        {
            // The hint comes first and the pharmacies query second; tapping the hint row sends its
            // text to QueryClick.
            _typeAheadObjects = new List<TypeAheadObject>
            {
                new TypeAheadObject(TypeAheadObject.TypeAheadObjectType.Hint, hint),
                new TypeAheadObject(TypeAheadObject.TypeAheadObjectType.PharmaciesQuery, pharmaciesQuery)
            };
        }

        public void LoadPharmaciesQuery(string pharmaciesQuery)
        {
            _typeAheadObjects = new List<TypeAheadObject>
            {
                new TypeAheadObject(TypeAheadObject.TypeAheadObjectType.PharmaciesQuery, pharmaciesQuery)
            };
        }
    }
}
