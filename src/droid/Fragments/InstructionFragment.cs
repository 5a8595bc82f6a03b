/*
 * Shows one medicine instruction from JSON: a header, an HTML body and an optional image loaded
 * from a URL. It then records the instruction in a capped history in shared preferences.
 * OnCreateView must run before ParseAndDisplay, which writes into the views it caches.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using Newtonsoft.Json;
using Velrevel.droid.Classes;
using Velrevel.shared;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Fragments
{
    public class InstructionFragment : Fragment
    {
        private ImageView _imageView;
        private TextView _medicineHeader;
        private TextView _htmlInstruction;

        public override View OnCreateView(Android.Views.LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_instruction, container, false);
            _imageView = view.FindViewById<ImageView>(Resource.Id.image);
            _medicineHeader = view.FindViewById<TextView>(Resource.Id.medicineHeader);
            _htmlInstruction = view.FindViewById<TextView>(Resource.Id.htmlInstruction);
            return view;
        }

        /// <summary>
        /// The parser also returns the image URL through the out parameter. A null instruction
        /// shows a not-found message with the header between two string resources, and returns
        /// before anything is saved.
        /// </summary>
        public void ParseAndDisplay(JsonValue jsonInstruction, string medicineHeader)
        {
            string imageUrl;
            var instruction = JsonTo.JsonToInstruction(jsonInstruction, medicineHeader, out imageUrl);
            if (instruction == null)
            {
                _htmlInstruction.Text = Resources.GetString(Resource.String.no_medicine_info_message) + medicineHeader + Resources.GetString(Resource.String.no_medicine_info_message2);
                return;
            }
            // Any exception while rendering or starting the image load replaces the body with an
            // error text, but the instruction is still saved to history below.
            try
            {
                _medicineHeader.Text = medicineHeader;
                _htmlInstruction.TextFormatted = instruction.GetFullHtmlRepresentation(Activity).FromHtml();
                if (!string.IsNullOrWhiteSpace(imageUrl))
                {
                    // The load is retried up to twice, 500 ms apart. A final failure is only
                    // logged with its URL, and the image stays empty.
                    ImageService.Instance.LoadUrl(imageUrl).Retry(2, 500).Error(exception => GAService.GetGASInstance().TrackAppException("Instruction Image Loading " + imageUrl, exception)).Into(_imageView);
                }
            }
            catch (Exception e)
            {
                GAService.GetGASInstance().TrackAppException("InstructionDisplaying " + medicineHeader, e);
                _htmlInstruction.Text = Resources.GetString(Resource.String.loading_data_error);
            }
            SaveToHistory(instruction);
        }

        /// <summary>
        /// Keeps at most saveLast entries, oldest first, with 5 as the default and 0 turning
        /// history off. With 5, adding F to [A,B,C,D,E] drops one oldest entry, giving [B,C,D,E,F].
        /// An existing C is moved to the end instead, giving [A,B,D,E,C]. Matching relies on
        /// Instruction's Equals.
        /// </summary>
        private void SaveToHistory(Instruction instruction)
        {
            ISharedPreferences sharedPreferences = Android.App.Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            ISharedPreferencesEditor editor = sharedPreferences.Edit();
            var saveLast = sharedPreferences.GetInt("saveLast", 5);
            if (saveLast == 0)
            {
                return;
            }
            // With nothing stored, the default is a serialized empty list, so the history starts
            // empty.
            var list = JsonConvert.DeserializeObject<List<Instruction>>(sharedPreferences.GetString("instructionsHistoryList", JsonConvert.SerializeObject(new List<Instruction>())));
            if (!list.Contains(instruction))
            {
                list.Add(instruction);
                if (list.Count > saveLast)
                {
                    list.RemoveAt(0);
                }
            }
            else
            {
                list.RemoveAll(item => item.Equals(instruction));
                list.Add(instruction);
            }
            editor.PutString("instructionsHistoryList", JsonConvert.SerializeObject(list));
            // Apply writes asynchronously, and this flag marks the stored history as changed for a
            // reader of the same store.
            editor.PutBoolean("repopulateMainRecyclerView", true);
            editor.Apply();
        }
    }
}
