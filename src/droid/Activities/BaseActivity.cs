/*
 * Holds the shared state and the dosage picker for search screens. OnCreate unpacks the launching
 * intent's search type, header, optional medicine item, dosage list and dosage id into fields.
 * Subclasses supply SearchAsync and BuildUrl. SearchIfNeeded and both dosage dialog actions show
 * the progress overlay around SearchAsync. Before searching, the dialog rewrites _searchType,
 * _dosageTitle and, for an exact pick, _dosageId, so subclasses see the user's choice through
 * these fields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Widget;
using Android.OS;
using Newtonsoft.Json;
using Velrevel.shared.Classes;
using Android.Content;
using Velrevel.shared;
using Velrevel.droid.Classes;
using Android.Support.V7.App;
using static Velrevel.shared.Enums;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public abstract class BaseActivity : CartProfileProgressBarTActivity
    {
        protected FrameLayout _fragmentContainer;
        /// <summary>
        /// Starts empty so the dialog can still be built when the intent carries no dosages.
        /// </summary>
        protected List<Dosage> _dosages = new List<Dosage>();
        public abstract Task SearchAsync();
        public abstract string BuildUrl();

        protected string   _medicineHeader;
        protected SearchType _searchType;
        /// <summary>
        /// The -1 default does not last: OnCreate overwrites it, and Bundle.GetInt returns 0 when
        /// the DosageId extra is absent.
        /// </summary>
        protected int _dosageId = -1;
        protected MedicineItem _medicineItem;
        protected string   _dosageTitle;
        /// <summary>
        /// Index into _dosages of the checked dialog row, or -1 when none is checked. It survives
        /// between dialog openings, so the last pick stays checked.
        /// </summary>
        private int    _chosenDosage = -1;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.RecycledListWithProgrssBarWithCart);

            _progressBar = FindViewById<RelativeLayout>(Resource.Id.progressBar);
            _fragmentContainer = FindViewById<FrameLayout>(Resource.Id.frameLayoutFrontContainer);

            // Extras is read without a null check, so the activity must be started with an extras
            // bundle.
            _searchType = (SearchType)Intent.Extras.GetInt("SearchType");
            _medicineHeader = Intent.Extras.GetString("MedicineHeader");

            // The medicine item and dosage list arrive as JSON strings. A missing or blank string
            // leaves the field at its default: a null item or an empty list.
            var medicineItem = Intent.Extras.GetString("MedicineItem");
            if (!string.IsNullOrWhiteSpace(medicineItem) )
            {
                _medicineItem = JsonConvert.DeserializeObject<MedicineItem>(medicineItem);
            }
            
            var dosages = Intent.Extras.GetString("Dosages");
            if (!string.IsNullOrWhiteSpace(dosages))
            {
                _dosages = JsonConvert.DeserializeObject<List<Dosage>>(dosages);
            }

            _dosageId = Intent.Extras.GetInt("DosageId");
        }

        public virtual async Task SearchIfNeeded()
        {
            ProgressBarVisibility = true;
            await SearchAsync();
            ProgressBarVisibility = false;
        }

        /// <summary>
        /// The dialog is built inside RunOnUiThread, so this method may be called from a background
        /// continuation. Any exception while building is logged rather than thrown.
        /// </summary>
        public void ChooseDosageDialog()
        {
            RunOnUiThread(() => {
            try
            {
                //GA START
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.DosageButtonClick, _medicineHeader);
                //GA END

                Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this, Resource.Style.myDialog);
                builder.SetTitle(Velrevel.droid.Resource.String.StringChooseDosageTitle);

                string[] dosageTitles = new string[_dosages.Count];
                for (int iIndex = 0; iIndex < _dosages.Count; iIndex++)
                {
                    dosageTitles[iIndex] = _dosages[iIndex].DosageTitle;
                }

                // Passing _chosenDosage as the checked item pre-selects the previous choice, and
                // -1 shows no row checked. Picking the third row, for example, stores 2, dismisses
                // the dialog and searches with SearchType.DosageId and that dosage's id and title.
                builder.SetSingleChoiceItems(dosageTitles, _chosenDosage, async (o, args) =>
                {
                    _chosenDosage = args.Which;
                    ((Dialog)o).Dismiss();
                    _searchType = SearchType.DosageId;
                    _dosageId = _dosages[_chosenDosage].DosageId;
                    _dosageTitle = _dosages[_chosenDosage].DosageTitle;

                    //GA START
                    GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ExactDosageClick, _medicineHeader);
                    //GA END

                     ProgressBarVisibility = true;
                     await this.SearchAsync();
                     ProgressBarVisibility = false;
                });

                // Returns to a whole-medicine search. It clears the remembered row and the dosage
                // title, so the next opening shows nothing checked.
                builder.SetNeutralButton(Velrevel.droid.Resource.String.StringAllDosageButton, async (c, d) =>
                {
                     _chosenDosage = -1;
                    _searchType = SearchType.MedicineId;
                    _dosageTitle = null;

                    
                    //GA START
                    GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ShowAllDosageClick, _medicineHeader);
                    //GA END
                    
                     ProgressBarVisibility = true;
                     await this.SearchAsync();
                     ProgressBarVisibility = false;
                });
                // The cancel button has an empty handler; pressing a dialog button closes the
                // dialog by itself.
                builder.SetPositiveButton(Velrevel.droid.Resource.String.StringCancel, (c, d) => 
                { 
                });   
                builder.Show();
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("dosageDialog", ex);
            }
            });
        }
    }
}
