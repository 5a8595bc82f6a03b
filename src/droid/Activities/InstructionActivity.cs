/*
 * Shows a medicine's instruction inside an InstructionFragment hosted by this activity. OnCreate
 * places a new fragment, or recovers the one restored from saved state, and then awaits
 * SearchIfNeeded. SearchAsync builds the address from the search type held by the base activity
 * and fetches the JSON. It then hands that JSON, with the medicine header, to the fragment to
 * parse and display. Network errors bring up the no-connection dialog, and other errors are
 * tracked and reported with a short toast.
 */
using System;
using System.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes;
using Velrevel.droid.Fragments;
using Velrevel.shared;
using static Velrevel.shared.Enums;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class InstructionActivity : BaseActivity
    {
        private InstructionFragment _instructionFragment;
        
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            GAService.GetGASInstance().TrackAppPage("Instruction");
            SetUpToolbar(Resource.String.instruction);

            // The fragment is kept in a field so that SearchAsync can pass the result to it; state
            // loss is allowed when committing. A recreated activity gets its fragment back from the
            // saved state.
            if (savedInstanceState == null)
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.placeForFragment, _instructionFragment = new InstructionFragment())
                    .CommitAllowingStateLoss();
            else
                _instructionFragment = (InstructionFragment)SupportFragmentManager.FindFragmentById(Resource.Id.placeForFragment);

            // _instructionFragment is assigned above before this await, and SearchAsync depends on
            // it being set.
            await SearchIfNeeded();
        }

        public override async Task SearchAsync()
        {
            // The search event is tracked before the online check, so it is recorded even when the
            // device is offline.
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.InstructionSearch, _medicineHeader);

            if (this.IsOnline())
            {
                try
                {
                    // An unrecognised search type yields an empty address. No request is then
                    // made, and the fragment is passed a null result.
                    var url = BuildUrl();
                    JsonValue result = null;
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        result = await AndroidUrlBuilder.FetchWebRequestAsync(this, url, null);
                    }
                    _instructionFragment.ParseAndDisplay(result, _medicineHeader);
                }
                catch (System.Net.WebException wex)
                {
                    // WebException is caught ahead of the general handler. Connection failures
                    // therefore get the no-connection dialog and are tracked with their status,
                    // instead of the toast.
                    this.ShowNoInternetDialog();
                    GAService.GetGASInstance().TrackAppException($"Instruction {wex.Status}", wex);
                }
                catch (Exception ex)
                {
                    // Failures other than network ones are tracked, with the id that was asked for
                    // (other search types are not reported), and the user is told.
                    switch (_searchType)
                    {
                        case SearchType.MedicineId:
                            GAService.GetGASInstance().TrackAppException($"Fetch instruction {_medicineHeader} {_medicineItem.MedicineId} {ex.Message}", ex);
                            break;
                        case SearchType.DosageId:
                            GAService.GetGASInstance().TrackAppException($"Fetch instruction {_medicineHeader} {_dosageId} {ex.Message}", ex);
                            break;
                    }
                    Toast.MakeText(this, Resource.String.loading_data_error, ToastLength.Short).Show();
                }
            }
            else
            {
                this.ShowNoInternetDialog();
            }
        }

        /// <summary>
        /// Picks the instruction address by search type: the current item's medicine id for
        /// MedicineId, the stored dosage id for DosageId, and an empty string for any other type.
        /// </summary>
        public override string BuildUrl()
        {
            switch (_searchType)
            {
                case SearchType.MedicineId:
                    return VelrevelUrlBuilder.Instruction(_medicineItem.MedicineId);
                case SearchType.DosageId:
                    return VelrevelUrlBuilder.Instruction(_dosageId);
                default:
                    return String.Empty;
            }
        }
    }
}
