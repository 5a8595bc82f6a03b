/*
 * Shows a dosage list passed in the intent and, for the tapped dosage, opens the screen chosen by
 * the caller. OnCreate reads the screen type and the JSON dosage list from the extras. The
 * adapter's click hands the dosage at the tapped index to LaunchSpecificActivity. That method
 * builds an intent whose SearchType, DosageId and MedicineHeader extras use the key names that
 * BaseActivity.OnCreate reads.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Newtonsoft.Json;
using System.Collections.Generic;
using Velrevel.droid.Classes;
using Velrevel.droid.Classes.Adapters;
using Velrevel.shared;
using Velrevel.shared.Classes;
using static Velrevel.shared.Enums;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class DosagesActivity : CartProfileProgressBarTActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.DosagesList);

            //GA START
            GAService.GetGASInstance().TrackAppPage("Dosages");
            //GA END
            SetUpToolbar(Resource.String.StringChooseAlikeMedWhichYouNeedTitle);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);

            recyclerView.SetBackgroundResource(Resource.Color.whiteDivider);

            recyclerView.SetLayoutManager(new LinearLayoutManager(this));

            var dividerItemDecoration = new SimpleDividerItemDecoration(this);
            recyclerView.AddItemDecoration(dividerItemDecoration);

            var screenType = (ScreenType) Intent.Extras.GetInt("screenType");
            var medicineName = Intent.Extras.GetString("medicineName");
            // Deserialized with no blank check, so the launching code must supply the dosages
            // extra as JSON.
            var dosages = JsonConvert.DeserializeObject<List<Dosage>>(Intent.Extras.GetString("dosages"));

            var dosagesRecyclerAdapter = new DosagesRecyclerAdapter(this, dosages);

            // The adapter reports a position into this same list, and the dosage title becomes the
            // header of the next screen.
            dosagesRecyclerAdapter.ItemClick += (o, index) =>
            {
                var dosage = dosages[index];

                //GA START
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ChooseDosage, dosage.DosageId.ToString());
                //GA END

                LaunchSpecificActivity(this, screenType, dosage.DosageTitle, dosage);
            };

            recyclerView.SetAdapter(dosagesRecyclerAdapter);
        }

        /// <summary>
        /// Static, needing only a context wrapper to start the activity. Instruction and Analogues
        /// screens are told to search by dosage id; the simple instruction screen gets only the
        /// dosage id and header.
        /// </summary>
        public static void LaunchSpecificActivity(ContextWrapper contextWrapper, ScreenType screenType, string medicineHeader, Dosage dosage)
        {
            Intent intent = null;
            switch (screenType)
            {
                case ScreenType.Instruction:
                    {
                        intent = new Intent(contextWrapper, typeof(InstructionActivity)).PutExtra("SearchType", (int)SearchType.DosageId);
                        break;
                    }
                case ScreenType.Analogues:
                    {
                        intent = new Intent(contextWrapper, typeof(AnaloguesActivity)).PutExtra("SearchType", (int)SearchType.DosageId);
                        break;
                    }
                case ScreenType.SimpleInstruction:
                    {
                        intent = new Intent(contextWrapper, typeof(SimpleInstructionActivity));
                        break;
                    }
            }
            intent.PutExtra("DosageId", dosage.DosageId);
            intent.PutExtra("MedicineHeader", medicineHeader);
            contextWrapper.StartActivity(intent);
        }
    }
}
