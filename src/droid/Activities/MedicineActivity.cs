/*
 * Shows one medicine, passed as JSON in the "medicineItem" intent extra, and sends the user on to
 * its instructions, pharmacies or analogues, or saves it locally. OnCreate first looks the
 * medicine up in the "savedMedicineItemsAndDosages" preference map. When online, it replaces the
 * dosages with a fresh server fetch and, if the medicine was already saved, rewrites both saved
 * maps. When offline, only a saved medicine keeps its instruction button. The _dosages list set
 * there is what every click handler reads, and the save handler writes the same two preference
 * keys plus a repopulate flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content.PM;

using Velrevel.shared;
using Velrevel.droid.Classes;
using Velrevel.shared.Classes;
using static Velrevel.shared.Enums;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class MedicineActivity : CartProfileProgressBarTActivity
    {
        /// <summary>
        /// The medicine on screen; it is also the key looked up in the saved map.
        /// </summary>
        MedicineItem _medicineItem;
        /// <summary>
        /// Set once in OnCreate; InstructionButton_Click uses it to pick the full Instruction
        /// screen when true and SimpleInstruction when false.
        /// </summary>
        bool _isOnline;
        /// <summary>
        /// Every saved medicine with its dosages, persisted as JSON under
        /// "savedMedicineItemsAndDosages" in the "restoreState" preferences.
        /// </summary>
        Dictionary<MedicineItem, List<Dosage>> _savedMedicineItemsAndDosages;
        /// <summary>
        /// Comes from the saved map or from GetDosagesAsync; it stays null when the medicine is
        /// unsaved and the device is offline, and in that case all four buttons are disabled.
        /// </summary>
        List<Dosage> _dosages;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Medicine);
            GAService.GetGASInstance().TrackAppPage("Medicine");
            SetUpToolbar("");
            _progressBar = FindViewById<RelativeLayout>(Resource.Id.progressBar);
            TextView medicineNameTextView = FindViewById<TextView>(Resource.Id.MedicineName);
            _medicineItem = JsonConvert.DeserializeObject<MedicineItem>(Intent.Extras.GetString("medicineItem"));
            medicineNameTextView.Text = _medicineItem.MedicineName;
            Button instructionButton = FindViewById<Button>(Resource.Id.InstructionButton);
            Button pharmaciesButton = FindViewById<Button>(Resource.Id.PharmaciesButton);
            Button analoguesButton = FindViewById<Button>(Resource.Id.AnaloguesButton);
            Button saveTheMedicineButton = FindViewById<Button>(Resource.Id.SaveTheMedicineButton);
            ProgressBarVisibility = true;
            ISharedPreferences pref = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            // A missing key falls back to an empty dictionary serialized and parsed back, so the
            // map is never null here.
            _savedMedicineItemsAndDosages = JsonConvert.DeserializeObject<Dictionary<MedicineItem, List<Dosage>>>(pref.GetString("savedMedicineItemsAndDosages", JsonConvert.SerializeObject(new Dictionary<MedicineItem, List<Dosage>>())));
            // The lookup relies on MedicineItem's equality; a miss sets _dosages to null, and a
            // hit disables saving because the medicine is already stored.
            bool medicineIsSaved = _savedMedicineItemsAndDosages.TryGetValue(_medicineItem, out _dosages);
            if (medicineIsSaved)
            {
                RunOnUiThread(() => saveTheMedicineButton.Enabled = false);
            }
            // The assignment inside the condition records connectivity for the instruction screen
            // choice later on.
            if (_isOnline = this.IsOnline())
            {
                // This replaces the stored dosages in memory even when the fetch fails, because
                // GetDosagesAsync then returns an empty list.
                _dosages = await GetDosagesAsync(this, _medicineItem.MedicineId);
                // An empty fetch leaves the stored entry as it was, so a failed refresh does not
                // wipe saved data.
                if (medicineIsSaved && _dosages.Count > 0)
                {
                    // Instructions are kept under "savedInstructions2", keyed by int; they are
                    // refreshed from the new dosages before both maps are written back in one
                    // Apply.
                    var savedInstructions = JsonConvert.DeserializeObject<Dictionary<int, Instruction>>(pref.GetString("savedInstructions2", JsonConvert.SerializeObject(new Dictionary<int, Instruction>())));
                    await TExtensions.UpdateSavedInstructionsFromDosagesAsync(this, savedInstructions, _dosages);
                    _savedMedicineItemsAndDosages[_medicineItem] = _dosages;
                    ISharedPreferencesEditor editor = pref.Edit();
                    editor.PutString("savedMedicineItemsAndDosages", JsonConvert.SerializeObject(_savedMedicineItemsAndDosages));
                    editor.PutString("savedInstructions2", JsonConvert.SerializeObject(savedInstructions));
                    editor.Apply();
                }
            }
            else
            {
                RunOnUiThread(() =>
                {
                    pharmaciesButton.Enabled = false;
                    analoguesButton.Enabled = false;
                    saveTheMedicineButton.Enabled = false;
                });
                // A saved medicine can still open its instructions offline from its stored
                // dosages, while an unsaved one has nothing to show.
                if (!medicineIsSaved)
                {
                    RunOnUiThread(() => instructionButton.Enabled = false);
                    TExtensions.ShowNoInternetDialog(this);
                }
            }
            ProgressBarVisibility = false;

            // Handlers are attached only after the awaited load, so no tap reaches them while
            // _dosages is still being set.
            instructionButton.Click += InstructionButton_Click;
            pharmaciesButton.Click += PharmaciesButton_Click;
            analoguesButton.Click += AnaloguesButton_Click;
            saveTheMedicineButton.Click += SaveTheMedicineButton_Click;
        }

        void InstructionButton_Click(object sender, EventArgs e)
        {
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.InstructionButtonClick, " ");
            ScreenType screenType = _isOnline ? ScreenType.Instruction : ScreenType.SimpleInstruction;
            // Several dosages that share one InstructionGroup let the first dosage stand for all
            // of them, and the list screen is skipped. For example, groups 3,3 open the
            // instruction directly, while groups 3,5 open DosagesActivity with the whole list
            // serialized. An empty list does nothing.
            if (_dosages.Count > 1)
            {
                bool allDosagesHaveTheSameInstructionGroup = true;
                foreach (Dosage dosage in _dosages)
                {
                    if (_dosages[0].InstructionGroup != dosage.InstructionGroup)
                    {
                        allDosagesHaveTheSameInstructionGroup = false;
                        break;
                    }
                }
                if (allDosagesHaveTheSameInstructionGroup)
                {
                    DosagesActivity.LaunchSpecificActivity(this, screenType, _medicineItem.MedicineName, _dosages[0]);
                }
                else
                {
                    StartActivity(new Intent(this, typeof(DosagesActivity))
                        .PutExtra("screenType", (int)screenType)
                        .PutExtra("medicineName", _medicineItem.MedicineName)
                        .PutExtra("dosages", JsonConvert.SerializeObject(_dosages))
                    );
                }
            }
            else if (_dosages.Count == 1)
            {
                DosagesActivity.LaunchSpecificActivity(this, screenType, _medicineItem.MedicineName, _dosages[0]);
            }
        }

        void PharmaciesButton_Click(object sender, EventArgs e)
        {
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.PharmaciesButtonClick, " ");
            // The dosage list is passed on unchanged, even when it is empty.
            PharmaciesActivity.StartActivityForMedicine(this, _medicineItem, _dosages);
        }

        void AnaloguesButton_Click(object sender, EventArgs e)
        {
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.AnaloguesButtonClick, " ");
            // Same grouping rule as InstructionButton_Click, but compared by AnalogueGroup and
            // always opening the Analogues screen.
            if (_dosages.Count > 1)
            {
                bool allDosagesHaveTheSameAnalogueGroup = true;
                foreach (Dosage dosage in _dosages)
                {
                    if (_dosages[0].AnalogueGroup != dosage.AnalogueGroup)
                    {
                        allDosagesHaveTheSameAnalogueGroup = false;
                        break;
                    }
                }
                if (allDosagesHaveTheSameAnalogueGroup)
                {
                    DosagesActivity.LaunchSpecificActivity(this, ScreenType.Analogues, _medicineItem.MedicineName, _dosages[0]);
                }
                else
                {
                    StartActivity(new Intent(this, typeof(DosagesActivity))
                        .PutExtra("screenType", (int)ScreenType.Analogues)
                        .PutExtra("medicineName", _medicineItem.MedicineName)
                        .PutExtra("dosages", JsonConvert.SerializeObject(_dosages))
                    );
                }
            }
            else if (_dosages.Count == 1)
            {
                DosagesActivity.LaunchSpecificActivity(this, ScreenType.Analogues, _medicineItem.MedicineName, _dosages[0]);
            }
        }

        async void SaveTheMedicineButton_Click(object sender, EventArgs e)
        {
            // An empty dosage list makes the tap do nothing.
            if (_dosages.Count > 0)
            {
                // The server-side favorite is added first; if it throws, nothing is stored locally
                // and the method returns with the button enabled again and the user told.
                if (this.IsOnline())
                {
                    // Disabling the button before the request keeps it from being tapped again
                    // while the await is pending.
                    RunOnUiThread(() =>
                    {
                        try
                        {
                            ((Button)sender).Enabled = false;
                            ProgressBarVisibility = true;
                        }
                        catch (Exception ex)
                        {
                            GAService.GetGASInstance().TrackAppException("UI M1", ex);
                        }
                    });
                    ISharedPreferences pref = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
                    try
                    {
                        string url = VelrevelUrlBuilder.AddFavoriteGood(_medicineItem.MedicineId);
                        // The user id read from the preferences is sent with the favorite request.
                        await AndroidUrlBuilder.FetchWebRequestAsync(this, url, TExtensions.GetUserId(pref));
                    }
                    catch (Exception ex)
                    {
                        GAService.GetGASInstance().TrackAppException("Adding Favorite Good " + _medicineItem.MedicineId, ex);
                        RunOnUiThread(() => ((Button)sender).Enabled = true);
                        ProgressBarVisibility = false;
                        TExtensions.ShowNoInternetDialog(this);
                        return;
                    }
                    // Saved instructions are loaded only after the server has accepted the
                    // favorite.
                    var savedInstructions = JsonConvert.DeserializeObject<Dictionary<int, Instruction>>(pref.GetString("savedInstructions2", JsonConvert.SerializeObject(new Dictionary<int, Instruction>())));
                    try
                    {
                        await TExtensions.UpdateSavedInstructionsFromDosagesAsync(this, savedInstructions, _dosages);
                    }
                    catch (Exception ex)
                    {
                        GAService.GetGASInstance().TrackAppException("UpdateSavedInstructionsFromDosagesAsync " + _medicineItem.MedicineId, ex);
                        return;
                    }
                    // Add throws if the key is already present; OnCreate disables this button when
                    // the medicine was found in the saved map.
                    _savedMedicineItemsAndDosages.Add(_medicineItem, _dosages);
                    ISharedPreferencesEditor editor = pref.Edit();
                    editor.PutString("savedMedicineItemsAndDosages", JsonConvert.SerializeObject(_savedMedicineItemsAndDosages));
                    editor.PutString("savedInstructions2", JsonConvert.SerializeObject(savedInstructions));
                    // A "repopulateMainRecyclerView" flag is written together with the two maps,
                    // all in a single Apply.
                    editor.PutBoolean("repopulateMainRecyclerView", true);
                    editor.Apply();
                    RunOnUiThread(() =>
                    {
                        try
                        {
                            Toast.MakeText(this, Resource.String.added_to_cart, ToastLength.Short).Show();
                            ProgressBarVisibility = false;
                        }
                        catch (Exception ex)
                        {
                            GAService.GetGASInstance().TrackAppException("UI M2", ex);
                        }
                    });
                    GAService.GetGASInstance().TrackAppEvent(GAEventCategory.SaveTheMedicine, " ");
                }
                else
                {
                    TExtensions.ShowNoInternetDialog(this);
                }
            }
        }

        /// <summary>
        /// Returns an empty list rather than null when offline, when the built URL is blank, or
        /// when the fetch or parse throws. Only the offline case shows a dialog; exceptions are
        /// just reported to tracking.
        /// </summary>
        public static async Task<List<Dosage>> GetDosagesAsync(Activity activity, string medicineId)
        {
            var dosages = new List<Dosage>();
            if (activity.IsOnline())
            {
                string url = VelrevelUrlBuilder.Dosages(medicineId);
                if (!string.IsNullOrWhiteSpace(url))
                {
                    try
                    {
                        // No user id is passed here, unlike the favorite request in
                        // SaveTheMedicineButton_Click.
                        dosages = JsonTo.JsonToDosagesList(await AndroidUrlBuilder.FetchWebRequestAsync(activity, url, null));
                    }
                    catch (Exception ex)
                    {
                        GAService.GetGASInstance().TrackAppException("Dosage getting " + medicineId, ex);
                    }
                }
            }
            else
            {
                TExtensions.ShowNoInternetDialog(activity);
            }
            return dosages;
        }
    }
}
