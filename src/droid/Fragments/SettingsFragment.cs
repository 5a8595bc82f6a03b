/*
 * Builds the settings screen from the Preferences XML in OnCreate and exposes typed handles to its
 * five preferences. It also writes each summary: list preferences show their selected entry. The
 * two switches are checked from the "restoreState" shared preferences, not from their own stored
 * values.
 */
using Android.Content;
using Android.OS;
using Android.Preferences;

namespace Velrevel.droid.Fragments
{
    /// <summary>
    /// The preferences of xml/Preferences. SettingsActivity listens for their changes and stores
    /// what they mean; this fragment only shows them with their current state.
    /// </summary>
    public class SettingsFragment : PreferenceFragment
    {
        public ListPreference LangPref { get; private set; }
        public ListPreference MapTypePref { get; private set; }
        public SwitchPreference AutoupdateLocationPref { get; private set; }
        public ListPreference SaveLastPref { get; private set; }
        public SwitchPreference PharmaciesViewPref { get; private set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AddPreferencesFromResource(Resource.Xml.Preferences);
            // A key whose XML type differs makes its cast throw InvalidCastException. A missing
            // key gives null, which then fails at the summary lines below.
            LangPref = (ListPreference)FindPreference("langList");
            MapTypePref = (ListPreference)FindPreference("mapTypeList");
            AutoupdateLocationPref = (SwitchPreference)FindPreference("autoupdateLocationSwitch");
            SaveLastPref = (ListPreference)FindPreference("saveLastList");
            PharmaciesViewPref = (SwitchPreference)FindPreference("pharmacyViewSwitch");

            // Entry is the display text of the selected value. When nothing is selected it is
            // null, which leaves the summary empty.
            LangPref.Summary = LangPref.Entry;
            MapTypePref.Summary = MapTypePref.Entry;
            SaveLastPref.Summary = SaveLastPref.Entry;
            // The switches show the values the app uses, which live in "restoreState".
            var pref = Android.App.Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            // With no stored value, automatic location updates count as on.
            AutoupdateLocationPref.Checked = pref.GetBoolean("autoupdateLocation", true);
            AutoupdateLocationPref.Summary = Resources.GetString(AutoupdateLocationPref.Checked ? Resource.String.onStatus : Resource.String.offStatus);
            // The view type is looked up in three steps: "pharmaciesViewType", then
            // "ABTestPharmacyViewType", then "map". Only the exact string "map" checks the switch,
            // so "list" or any other value shows the list view.
            PharmaciesViewPref.Checked = pref.GetString("pharmaciesViewType", pref.GetString("ABTestPharmacyViewType", "map")) == "map";
            PharmaciesViewPref.Summary = Resources.GetString(PharmaciesViewPref.Checked ? Resource.String.mapView : Resource.String.listView);
        }
    }
}
