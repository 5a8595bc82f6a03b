/*
 * Shows an instruction from local data only: a saved instruction found by the DosageId extra,
 * replaced by an instruction passed whole as JSON when that extra is present. With neither, a
 * message naming the medicine header fills the text view. Otherwise the header and the instruction
 * rendered from HTML are shown, and a rendering failure falls back to a loading-error text.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;
using Velrevel.droid.Classes;
using Velrevel.shared;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Activities
{
    /// <summary>
    /// Shows an instruction without the network: the one saved with a saved medicine under its
    /// dosage id, or a recent instruction passed whole.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SimpleInstructionActivity : DefaultTActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SimpleInstruction);
            GAService.GetGASInstance().TrackAppPage("Simple Instruction");
            SetUpToolbar(Resource.String.instruction);

            var medicineHeader = Intent.Extras.GetString("MedicineHeader");
            var htmlInstruction = FindViewById<TextView>(Resource.Id.htmlInstruction);
            // Saved instructions are stored as a JSON dictionary keyed by dosage id; the "{}"
            // default turns a missing key into an empty dictionary.
            var savedInstructions = JsonConvert.DeserializeObject<Dictionary<int, Instruction>>(Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).GetString("savedInstructions2", "{}"));
            Instruction instruction;
            // A missing DosageId reads as 0, and an id with no saved entry leaves instruction
            // null.
            savedInstructions.TryGetValue(Intent.Extras.GetInt("DosageId"), out instruction);
            var instructionJson = Intent.Extras.GetString("instruction");
            // A passed instruction takes precedence over the saved one.
            if (instructionJson != null)
            {
                instruction = JsonConvert.DeserializeObject<Instruction>(instructionJson);
            }
            if (instruction == null)
            {
                htmlInstruction.Text = Resources.GetString(Resource.String.no_medicine_info_message) + medicineHeader + Resources.GetString(Resource.String.no_medicine_info_message2);
                return;
            }
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.OpenSavedInstruction, medicineHeader);
            // Errors from building or parsing the HTML are caught, so the screen still shows a
            // message.
            try
            {
                FindViewById<TextView>(Resource.Id.medicineHeader).Text = medicineHeader;
                htmlInstruction.TextFormatted = instruction.GetFullHtmlRepresentation(this).FromHtml();
            }
            catch (Exception e)
            {
                GAService.GetGASInstance().TrackAppException("SimpleInstructionDisplaying " + medicineHeader, e);
                htmlInstruction.Text = Resources.GetString(Resource.String.loading_data_error);
            }
        }
    }
}
