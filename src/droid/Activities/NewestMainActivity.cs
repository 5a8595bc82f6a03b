/*
 * Runs the main search screen and, below it, the list of saved medicines and recent instructions.
 * Typing restarts a one-shot timer; when it fires, a type-ahead request fills the suggestion list,
 * and if nothing matches, a hint request follows, or else a plain pharmacies query is offered. The
 * keyboard's search action shows full results in a separate adapter instead. _typeAheadTimerId is
 * the counter shared by these requests that lets a late reply be dropped. The lower list is built
 * from shared preferences and rebuilt in OnResume when another screen sets the
 * "repopulateMainRecyclerView" flag. The two static download methods fill the same preference keys
 * from the account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using Velrevel.droid.Classes;
using Velrevel.droid.Classes.Adapters;
using Velrevel.droid.Classes.Views;
using Velrevel.shared;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Activities
{
    /// <summary>
    /// The main screen: the medicine search with its type-ahead, and below it the saved medicines
    /// and recently viewed instructions.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class NewestMainActivity : CartProfileProgressBarTActivity
    {
        private EditText _searchEditText;
        private RecyclerView _searchRecyclerView;
        private View _mainLayout;
        private EmptyRecyclerView _mainRecyclerView;
        /// <summary>
        /// Reused for recent searches, suggestions and hints; Search builds its own
        /// SearchResultsRecyclerAdapter.
        /// </summary>
        private TypeAheadRecyclerAdapter _typeAheadAdapter;
        private MainRecyclerAdapter _mainAdapter;
        /// <summary>
        /// One-shot timer (AutoReset false) restarted on each keystroke, so a type-ahead request
        /// goes out only after typing pauses for the resource's interval.
        /// </summary>
        private Timer _typeAheadTimer;
        /// <summary>
        /// Incremented on every type-ahead request, every search and every clearing of the field; a
        /// reply is shown only if the id it echoes equals this counter minus one. Example: a
        /// request takes id 5 (counter becomes 6); the user clears the field (counter 7); the reply
        /// echoing "5" is compared with "6" and dropped.
        /// </summary>
        private int _typeAheadTimerId = 0;
        /// <summary>
        /// Latest text of the search field; the timer handler reads it when it fires.
        /// </summary>
        private string _query;

        /// <summary>
        /// Looked up on every access rather than cached, so the static download methods can use it
        /// without an instance.
        /// </summary>
        private static ISharedPreferences Pref => Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);

        #region Life cycle
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.NewestMain);
            GAService.GetGASInstance().TrackAppPage("Main");
            SetUpToolbar("");
            // The main screen is the root, so it has no up arrow.
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            _progressBar = FindViewById<RelativeLayout>(Resource.Id.progressBar);
            _searchEditText = FindViewById<EditText>(Resource.Id.searchEditText);
            _searchRecyclerView = FindViewById<RecyclerView>(Resource.Id.typeAheadRecyclerView);
            _searchRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            _mainLayout = FindViewById<View>(Resource.Id.mainLayout);
            _mainRecyclerView = FindViewById<EmptyRecyclerView>(Resource.Id.mainRecyclerView);
            _mainRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            _mainRecyclerView.SetEmptyView(FindViewById<TextView>(Resource.Id.mainEmptyView));

            _typeAheadAdapter = new TypeAheadRecyclerAdapter(this);
            _typeAheadAdapter.QueryClick += (s, query) => RunQuery(query);
            _typeAheadAdapter.MedicineItemClick += MedicineItem_Click;
            _typeAheadAdapter.PharmaciesQueryClick += (s, query) => OpenPharmacies(query);

            // System.Timers raises Elapsed on a thread-pool thread, not the UI thread.
            _typeAheadTimer = new Timer(Resources.GetInteger(Resource.Integer.addressTypeAheadTimerTimeout)) { AutoReset = false };
            _typeAheadTimer.Elapsed += TypeAheadTimer_Elapsed;
            _searchEditText.TextChanged += SearchEditText_TextChanged;
            // Only the Search IME action runs a search; other editor actions are ignored.
            _searchEditText.EditorAction += (s, e) =>
            {
                if (e.ActionId == ImeAction.Search)
                {
                    Search(_searchEditText.Text);
                }
            };

            // Both lists are filled from local data first; the AB test request is made only when
            // online, and again later if the no-internet row is tapped once a connection is back.
            ShowRecents();
            PopulateMainRecyclerView();
            if (this.IsOnline())
            {
                GetABTest();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Other screens flag a change of the saved medicines, the instruction history or (after
            // log-in) the recent searches.
            if (Pref.GetBoolean("repopulateMainRecyclerView", false))
            {
                // The flag is cleared before rebuilding, so one change by another screen causes
                // one rebuild.
                Pref.Edit().PutBoolean("repopulateMainRecyclerView", false).Apply();
                PopulateMainRecyclerView();
                // Recent searches are reloaded only while the field is empty, so suggestions
                // already on screen are not replaced.
                if (string.IsNullOrWhiteSpace(_query))
                {
                    ShowRecents();
                }
            }
            // Connectivity may have changed while another screen was open.
            UpdateNoInternetView();
        }
        #endregion

        #region Search
        private void SearchEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            _query = e.Text.ToString();
            // Stopping first means each keystroke restarts the full interval; an empty field
            // starts no request.
            _typeAheadTimer.Stop();
            if (string.IsNullOrWhiteSpace(_query))
            {
                // A reply still on its way is for an older id now, so it is dropped.
                _typeAheadTimerId++;
                ShowRecents();
                return;
            }
            _typeAheadTimer.Start();
        }

        /// <summary>
        /// Runs on a timer thread, so list updates go through RunOnUiThread.
        /// </summary>
        private async void TypeAheadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Captured once, as the field can change while the requests below are awaited; the
            // reply check and the displayed query use this copy.
            var query = _query;
            // Offline, nothing happens and the current list stays on screen.
            if (!this.IsOnline())
            {
                return;
            }
            try
            {
                // Each request gets an increasing id that the server echoes back; only the reply
                // to the latest one is shown, as replies can arrive out of order.
                int typeAheadId = _typeAheadTimerId++;
                var json = await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.TypeAhead(typeAheadId, query));
                List<MedicineItem> suggestions;
                // JsonToMedicinesList returns the id echoed by the server; a mismatch means a
                // newer request or a clearing has happened since.
                if ((_typeAheadTimerId - 1).ToString() != JsonTo.JsonToMedicinesList(json, out suggestions))
                {
                    return;
                }
                string hint = null;
                if (suggestions.Count == 0)
                {
                    // Only when there are no suggestions; the hint request reuses the same id and
                    // its reply is checked the same way.
                    json = await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.Hint(typeAheadId, query));
                    if ((_typeAheadTimerId - 1).ToString() != JsonTo.JsonToHint(json, out hint))
                    {
                        return;
                    }
                }
                // Recent searches whose name contains the query, ignoring case; a null name counts
                // as empty. Example: "asp" matches "Aspirin".
                var foundRecents = GetRecents().Where(m => ((string)m.MedicineName ?? string.Empty).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

                RunOnUiThread(() =>
                {
                    try
                    {
                        if (suggestions.Count > 0)
                        {
                            _typeAheadAdapter.LoadSuggestions(foundRecents, suggestions, query);
                        }
                        else if (hint != null)
                        {
                            _typeAheadAdapter.LoadHintAndPharmaciesQuery(hint, query);
                        }
                        else
                        {
                            _typeAheadAdapter.LoadPharmaciesQuery(query);
                        }
                        // While suggestions are shown, the saved medicines and instructions are
                        // hidden.
                        ShowSearchAdapter(_typeAheadAdapter, false);
                    }
                    catch (Exception ex)
                    {
                        // This lambda runs later on the UI thread, outside the outer try, so it
                        // needs its own catch.
                        GAService.GetGASInstance().TrackAppException("RunOnUiThread TypeAheadTimer_Elapsed", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("TypeAhead " + query, ex);
            }
        }

        /// <summary>
        /// The keyboard's search action: the medicines found for the query, then the search in
        /// pharmacies.
        /// </summary>
        private async void Search(string query)
        {
            // A blank query does nothing, not even the analytics event.
            if (string.IsNullOrWhiteSpace(query))
            {
                return;
            }
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.Search, query);
            if (!this.IsOnline())
            {
                this.ShowNoInternetDialog();
                return;
            }
            // The search takes the next request id, so a type-ahead reply still on its way is
            // dropped.
            _typeAheadTimer.Stop();
            ProgressBarVisibility = true;
            try
            {
                // Post-increment: the request uses the current id and the counter moves on, so any
                // type-ahead reply still pending fails its check. The id echoed in this reply is
                // not checked.
                var json = await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.TypeAhead(_typeAheadTimerId++, query));
                List<MedicineItem> medicineItems;
                JsonTo.JsonToMedicinesList(json, out medicineItems);
                var searchResultsAdapter = new SearchResultsRecyclerAdapter(this, query, medicineItems);
                searchResultsAdapter.MedicineItemClick += MedicineItem_Click;
                searchResultsAdapter.QueryClick += (s, q) => OpenPharmacies(q);
                RunOnUiThread(() => ShowSearchAdapter(searchResultsAdapter, false));
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("Search " + query, ex);
            }
            // Reached after success and after a logged failure alike.
            ProgressBarVisibility = false;
        }

        private void RunQuery(string query)
        {
            // Setting Text raises TextChanged, which restarts the type-ahead timer; Search then
            // stops it, so this order leaves only the search request.
            _searchEditText.Text = query;
            Search(query);
        }

        /// <summary>
        /// The saved medicines and instructions are shown only under the recent searches.
        /// </summary>
        private void ShowSearchAdapter(RecyclerView.Adapter adapter, bool showMainList)
        {
            _searchRecyclerView.SetAdapter(adapter);
            _mainLayout.Visibility = showMainList ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ShowRecents()
        {
            _typeAheadAdapter.LoadRecents(GetRecents());
            ShowSearchAdapter(_typeAheadAdapter, true);
        }

        private static List<MedicineItem> GetRecents()
        {
            // "[]" as the default gives an empty list before anything has been chosen.
            return JsonConvert.DeserializeObject<List<MedicineItem>>(Pref.GetString("recentMs", "[]"));
        }

        /// <summary>
        /// The chosen medicine goes first in the recent searches, and into the account's search
        /// history when logged in.
        /// </summary>
        private async void MedicineItem_Click(object sender, MedicineItem medicineItem)
        {
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ChooseSearchResult, medicineItem.MedicineName);
            var recents = GetRecents();
            // Remove drops an entry only if MedicineItem's equality matches one; then the item
            // moves to the front instead of being listed twice.
            recents.Remove(medicineItem);
            recents.Insert(0, medicineItem);
            var editor = Pref.Edit();
            editor.PutString("recentMs", JsonConvert.SerializeObject(recents));
            editor.Apply();
            OpenMedicine(medicineItem);
            // Clearing the field brings back the recent searches.
            _searchEditText.Text = string.Empty;

            // Only a logged-in user gets the server-side history entry; a failure there is logged
            // and the local recent list keeps the change.
            UserProfile user = UserProfile.Load(Pref);
            if (user != null)
            {
                try
                {
                    await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.AddToSearchGoodsHistory(medicineItem.MedicineId), user.Id);
                }
                catch (Exception ex)
                {
                    GAService.GetGASInstance().TrackAppException("Adding to History " + medicineItem.MedicineId, ex);
                }
            }
        }

        private void OpenMedicine(MedicineItem medicineItem)
        {
            StartActivity(new Intent(this, typeof(MedicineActivity)).PutExtra("medicineItem", JsonConvert.SerializeObject(medicineItem)));
        }

        /// <summary>
        /// A query has no medicine id, so it travels as the header.
        /// </summary>
        private void OpenPharmacies(string query)
        {
            StartActivity(new Intent(this, typeof(PharmaciesActivity))
                .PutExtra("SearchType", (int)Enums.SearchType.Query)
                .PutExtra("MedicineHeader", query));
        }
        #endregion

        #region Saved medicines and recent instructions
        private void PopulateMainRecyclerView()
        {
            // Only the dictionary's keys are shown here; the dosages are used when a medicine is
            // deleted.
            var savedMedicineItemsAndDosages = JsonConvert.DeserializeObject<Dictionary<MedicineItem, List<Dosage>>>(Pref.GetString("savedMedicineItemsAndDosages", "{}"));
            var recentInstructions = JsonConvert.DeserializeObject<List<Instruction>>(Pref.GetString("instructionsHistoryList", "[]"));
            // A new adapter on each call, so the handlers below are attached to it afresh.
            _mainAdapter = new MainRecyclerAdapter(this, savedMedicineItemsAndDosages.Keys.ToList(), recentInstructions);
            _mainAdapter.NoInternetViewClick += (s, e) =>
            {
                // The tap rechecks connectivity; if online, the row is hidden and the AB test is
                // fetched again.
                if (UpdateNoInternetView())
                {
                    GetABTest();
                }
            };
            _mainAdapter.SavedMedicineItemClick += (s, medicineItem) =>
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.SavedMedicineItemClick, medicineItem.MedicineName);
                OpenMedicine(medicineItem);
            };
            _mainAdapter.DeleteSavedMedicineItemClick += MainAdapter_DeleteSavedMedicineItemClick;
            _mainAdapter.RecentInstructionClick += (s, instruction) =>
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.OpenRecentInstruction, instruction.MedicineTitle);
                // A recent instruction has no dosage id, so it travels whole.
                StartActivity(new Intent(this, typeof(SimpleInstructionActivity))
                    .PutExtra("MedicineHeader", instruction.MedicineTitle)
                    .PutExtra("instruction", JsonConvert.SerializeObject(instruction)));
            };
            _mainAdapter.DeleteRecentInstructionClick += (s, instruction) =>
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.DeleteRecentInstruction, instruction.MedicineTitle);
                // Reads the stored list again rather than using the adapter's copy, removes the
                // instruction, and writes it back.
                var list = JsonConvert.DeserializeObject<List<Instruction>>(Pref.GetString("instructionsHistoryList", "[]"));
                list.Remove(instruction);
                var editor = Pref.Edit();
                editor.PutString("instructionsHistoryList", JsonConvert.SerializeObject(list));
                editor.Apply();
            };
            _mainRecyclerView.SetAdapter(_mainAdapter);
            // The new adapter starts with the no-internet row matching the current connectivity.
            UpdateNoInternetView();
        }

        /// <summary>
        /// Returns whether the device is online; the no-internet row is shown while it is not.
        /// </summary>
        private bool UpdateNoInternetView()
        {
            if (this.IsOnline())
            {
                _mainAdapter.HideNoInternetView();
                return true;
            }
            _mainAdapter.ShowNoInternetView();
            return false;
        }

        /// <summary>
        /// The medicine is dropped with its dosages' instructions, then from the account.
        /// </summary>
        private async void MainAdapter_DeleteSavedMedicineItemClick(object sender, MedicineItem medicineItem)
        {
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.DeleteSavedMedicineItem, medicineItem.MedicineName);
            var pref = Pref;
            var savedMedicineItemsAndDosages = JsonConvert.DeserializeObject<Dictionary<MedicineItem, List<Dosage>>>(pref.GetString("savedMedicineItemsAndDosages", "{}"));
            var savedInstructions = JsonConvert.DeserializeObject<Dictionary<int, Instruction>>(pref.GetString("savedInstructions2", "{}"));
            List<Dosage> dosages;
            // Each dosage's instruction is removed by DosageId. A medicine not in the dictionary
            // removes nothing, yet both keys are still rewritten and the server request is still
            // sent.
            if (savedMedicineItemsAndDosages.TryGetValue(medicineItem, out dosages))
            {
                foreach (var dosage in dosages)
                {
                    savedInstructions.Remove(dosage.DosageId);
                }
                savedMedicineItemsAndDosages.Remove(medicineItem);
            }
            var editor = pref.Edit();
            editor.PutString("savedMedicineItemsAndDosages", JsonConvert.SerializeObject(savedMedicineItemsAndDosages));
            editor.PutString("savedInstructions2", JsonConvert.SerializeObject(savedInstructions));
            editor.Apply();
            try
            {
                // The server removal comes after the local one; if it fails, only the exception is
                // logged and the local removal stands.
                await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.RemoveFavoriteGood(medicineItem.MedicineId), pref.GetUserId());
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("Removing Favorite Good " + medicineItem.MedicineId, ex);
            }
        }
        #endregion

        #region Server data
        /// <summary>
        /// Stores which view the pharmacies screen opens on ("map" or "list").
        /// </summary>
        private async void GetABTest()
        {
            try
            {
                var json = await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.ABTest(), Pref.GetUserId());
                // Stores whatever JsonToABTest returns under "ABTestPharmacyViewType".
                Pref.Edit().PutString("ABTestPharmacyViewType", JsonTo.JsonToABTest(json)).Apply();
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("ABTest", ex);
            }
        }

        /// <summary>
        /// Replaces the recent searches with the account's search history. Failures reach the
        /// caller.
        /// </summary>
        public static async Task DownloadAndSaveSearchHistoryAsync(Activity activity)
        {
            var json = await AndroidUrlBuilder.FetchWebRequestAsync(activity, VelrevelUrlBuilder.GetSearchGoodsHistory(), Pref.GetUserId());
            var editor = Pref.Edit();
            // Overwrites "recentMs" wholesale with the account's list.
            editor.PutString("recentMs", JsonConvert.SerializeObject(JsonTo.JsonToMedicinesList(json)));
            editor.Apply();
        }

        /// <summary>
        /// Adds the account's saved medicines, with their dosages and instructions, to the ones
        /// saved on the device. Failures reach the caller.
        /// </summary>
        public static async Task DownloadAndSaveFavoriteGoodsAsync(Activity activity)
        {
            var pref = Pref;
            var json = await AndroidUrlBuilder.FetchWebRequestAsync(activity, VelrevelUrlBuilder.GetFavoriteGoods(), pref.GetUserId());
            // Merges into the local data: medicines saved only on the device are kept, and an
            // account medicine replaces the dosage list of any equal key.
            var savedMedicineItemsAndDosages = JsonConvert.DeserializeObject<Dictionary<MedicineItem, List<Dosage>>>(pref.GetString("savedMedicineItemsAndDosages", "{}"));
            var savedInstructions = JsonConvert.DeserializeObject<Dictionary<int, Instruction>>(pref.GetString("savedInstructions2", "{}"));
            // One dosage request per medicine, awaited in turn; an exception midway stops the
            // loop, and nothing has been written yet, since the editor is used only after the
            // loop.
            foreach (var medicineItem in JsonTo.JsonToMedicinesList(json))
            {
                var dosages = await MedicineActivity.GetDosagesAsync(activity, medicineItem.MedicineId);
                await TExtensions.UpdateSavedInstructionsFromDosagesAsync(activity, savedInstructions, dosages);
                savedMedicineItemsAndDosages[medicineItem] = dosages;
            }
            var editor = pref.Edit();
            editor.PutString("savedMedicineItemsAndDosages", JsonConvert.SerializeObject(savedMedicineItemsAndDosages));
            editor.PutString("savedInstructions2", JsonConvert.SerializeObject(savedInstructions));
            editor.Apply();
        }
        #endregion
    }
}
