/*
 * Holds a medicine instruction, renders it as HTML, compares instructions by content and loads the
 * saved list from shared preferences. Loading also migrates entries stored under an older key in
 * the response format. Those entries are cast to Instruction, merged in, sorted and written back
 * under the newer key, and only that key is used afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Newtonsoft.Json;
using Velrevel.droid;
using Velrevel.shared.Responses;

namespace Velrevel.shared.Classes
{
    public class Instruction : IEquatable<Instruction>
    {
        public string MedicineTitle { get; set; }
        public string MedicineManufacturer { get; set; }
        public string MedicineInternationalTitle { get; set; }
        public string ATCCode { get; set; }
        public string ATCTitle { get; set; }
        public string PharmacologicalGroup { get; set; }
        public string Html { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }

        /// <summary>
        /// Appends one paragraph per non-blank field, with its localized label in italics, then the
        /// raw Html body. Blank fields add nothing, so an empty instruction yields an empty string.
        /// </summary>
        public string GetFullHtmlRepresentation(Context context)
        {
            var html = string.Empty;
            if (!string.IsNullOrWhiteSpace(MedicineManufacturer)) html += $"<p><i>{context.Resources.GetString(Resource.String.manufacturer)}</i> {MedicineManufacturer}</p>";
            if (!string.IsNullOrWhiteSpace(MedicineInternationalTitle)) html += $"<p><i>{context.Resources.GetString(Resource.String.international_name)}</i> {MedicineInternationalTitle}</p>";
            // The ATC paragraph appears when either part is present; with only a title it holds
            // just " (title)", with both it reads "label code (title)".
            if (!string.IsNullOrWhiteSpace(ATCCode) || !string.IsNullOrWhiteSpace(ATCTitle))
            {
                html += "<p>";
                if (!string.IsNullOrWhiteSpace(ATCCode)) html += $"<i>{context.Resources.GetString(Resource.String.atc_code)}</i> {ATCCode}";
                if (!string.IsNullOrWhiteSpace(ATCTitle)) html += $" ({ATCTitle})";
                html += "</p>";
            }
            if (!string.IsNullOrWhiteSpace(PharmacologicalGroup)) html += $"<p><i>{context.Resources.GetString(Resource.String.pharmacological_group)}</i> {PharmacologicalGroup}</p>";
            if (!string.IsNullOrWhiteSpace(Html)) html += Html;
            return html;
        }

        /// <summary>
        /// Compares the seven content fields with ordinal string equality, where two nulls count as
        /// equal; Name1 and Name2 are ignored.
        /// </summary>
        public bool Equals(Instruction other)
        {
            if (other == null) return false;
            return string.Equals(MedicineTitle, other.MedicineTitle) &&
                   string.Equals(Html, other.Html) &&
                   string.Equals(MedicineManufacturer, other.MedicineManufacturer) &&
                   string.Equals(MedicineInternationalTitle, other.MedicineInternationalTitle) &&
                   string.Equals(ATCCode, other.ATCCode) &&
                   string.Equals(ATCTitle, other.ATCTitle) &&
                   string.Equals(PharmacologicalGroup, other.PharmacologicalGroup);
        }

        public static List<Instruction> GetSavedInstructionsList(ISharedPreferences pref,
            ISharedPreferencesEditor edit)
        {
            // Missing keys default to a serialized empty list, so both lists deserialize to empty
            // lists rather than null.
            var oldInstructionsList = JsonConvert.DeserializeObject<List<GetInstructionRequest.Response>>(
                pref.GetString("savedInstructionsList",
                    JsonConvert.SerializeObject(new List<GetInstructionRequest.Response>())));
            var instructionsList =
                JsonConvert.DeserializeObject<List<Instruction>>(
                    pref.GetString("savedInstructionsListV2",
                        JsonConvert.SerializeObject(new List<Instruction>())));
            if (oldInstructionsList.Count > 0)
            {
                foreach (var oldInstruction in oldInstructionsList)
                {
                    instructionsList.Add((Instruction)oldInstruction);
                }

                // Sorting happens only during migration; otherwise the list keeps its stored
                // order.
                instructionsList = instructionsList.OrderBy(i => i.MedicineTitle).ToList();
                edit.Remove("savedInstructionsList");
                edit.PutString("savedInstructionsListV2", JsonConvert.SerializeObject(instructionsList));
                // Apply commits asynchronously and also writes any other edits already queued on
                // the caller's editor.
                edit.Apply();
            }
            return instructionsList;
        }
    }
}
