/*
 * Shows a medicine's analogue groups in a RecyclerView. OnCreateView inflates the layout and keeps
 * the list and the empty-state text. ParseAndDisplay later builds an adapter from the JSON result
 * and wires each item click to an analytics event plus a MedicineActivity launch. It then installs
 * the adapter and toggles the empty text on the UI thread.
 */
using System.Json;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Velrevel.droid.Activities;
using Velrevel.droid.Classes;
using Velrevel.droid.Classes.Adapters;
using Velrevel.shared;

namespace Velrevel.droid.Fragments
{
    /// <summary>
    /// Shows a medicine's analogues in groups; an analogue opens its medicine screen.
    /// </summary>
    public class AnaloguesFragment : Fragment
    {
        private RecyclerView _recyclerView;
        private TextView _noAnaloguesText;

        public override View OnCreateView(Android.Views.LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_analogues, container, false);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.analoguesRecyclerView);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            _noAnaloguesText = view.FindViewById<TextView>(Resource.Id.noAnaloguesText);
            return view;
        }

        /// <summary>
        /// Must run after OnCreateView. A null or failed result gives no groups.
        /// </summary>
        public void ParseAndDisplay(JsonValue jsonResult, string medicineHeader)
        {
            var adapter = new AnaloguesRecyclerAdapter(medicineHeader, JsonTo.JsonToGroupsList(jsonResult, medicineHeader));
            adapter.ItemClick += (s, medicineItem) =>
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.AnalogueClick, medicineItem.MedicineName);
                // The item travels as a JSON string under the "medicineItem" extra, so the reading
                // side must use that key and deserialize it.
                StartActivity(new Intent(Activity, typeof(MedicineActivity)).PutExtra("medicineItem", JsonConvert.SerializeObject(medicineItem)));
            };
            // Only the view changes run inside RunOnUiThread, while the adapter is built on the
            // calling thread. So this method can be called from a worker thread, but Activity must
            // still be attached.
            Activity.RunOnUiThread(() =>
            {
                _recyclerView.SetAdapter(adapter);
                // The empty-state text is shown only when the adapter reports zero rows. Otherwise
                // it is Gone, taking no space in the layout.
                _noAnaloguesText.Visibility = adapter.ItemCount == 0 ? ViewStates.Visible : ViewStates.Gone;
            });
        }
    }
}
