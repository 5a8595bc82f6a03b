// Stand-in for Mono.Android's Android.Preferences: the default shared preferences, their defaults from the preferences
// XML, and PreferenceFragment showing ListPreference/SwitchPreference bound to that store.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Views;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        static readonly XNamespace Ns = "http://schemas.android.com/apk/res/android";

        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Get(PackageManagerName + "_preferences");

        static string PackageManagerName => Android.Content.PM.PackageManager.ManifestPackage;

        public static void SetDefaultValues(Context context, int resId, bool readAgain)
        {
            var done = SharedPreferences.Get("_has_set_default_values");
            if (!readAgain && done.GetBoolean("_has_set_default_values", false))
                return;
            var store = GetDefaultSharedPreferences(context);
            var editor = store.Edit();
            foreach (var p in Parse(context, resId))
                if (p.DefaultValue != null && !store.Contains(p.Key))
                    p.Persist(editor, p.DefaultValue);
            editor.Apply();
            done.Edit().PutBoolean("_has_set_default_values", true).Apply();
        }

        internal static List<Preference> Parse(Context context, int resId) =>
            XDocument.Load(StandIn.ResourceTable.FileOf(resId)).Root.Descendants().Select(e =>
            {
                var p = e.Name.LocalName switch
                {
                    "ListPreference" => new ListPreference(context)
                    {
                        Entries = Array(context, e), EntryValues = Array(context, e, "entryValues")
                    },
                    "SwitchPreference" => new SwitchPreference(context),
                    _ => new Preference(context)
                };
                p.Key = (string)e.Attribute(Ns + "key");
                p.Title = StandIn.ResourceTable.Text(context, (string)e.Attribute(Ns + "title"));
                p.Summary = StandIn.ResourceTable.Text(context, (string)e.Attribute(Ns + "summary"));
                p.DefaultValue = (string)e.Attribute(Ns + "defaultValue");
                return p;
            }).ToList();

        static string[] Array(Context context, XElement e, string name = "entries")
        {
            var id = StandIn.ResourceTable.Ref((string)e.Attribute(Ns + name));
            return id == 0 ? new string[0] : context.Resources.GetStringArray(id);
        }

        // The device's "pref KEY VALUE": through the preference when one is shown, else straight into the store.
        internal static void SetFromDevice(string key, string value)
        {
            var shown = StandIn.Device.CurrentActivity?.FragmentManager.Added.OfType<PreferenceFragment>()
                .Select(f => f.FindPreference(key)).FirstOrDefault(p => p != null);
            var store = GetDefaultSharedPreferences(StandIn.Device.AppContext);
            if (shown is ListPreference list)
                list.Value = value;
            else if (shown is SwitchPreference sw)
                sw.Checked = bool.Parse(value);
            else if (bool.TryParse(value, out var b))
                store.Edit().PutBoolean(key, b).Apply();
            else
                store.Edit().PutString(key, value).Apply();
        }
    }

    public class Preference : Java.Lang.Object
    {
        public Preference(Context context) { Context = context; }
        public Context Context { get; }
        public string Key { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        internal string DefaultValue;
        internal ISharedPreferences Store => PreferenceManager.GetDefaultSharedPreferences(Context);

        internal virtual void Persist(ISharedPreferencesEditor editor, string value) => editor.PutString(Key, value);
        internal virtual string Shown => null;
    }

    public class ListPreference : Preference
    {
        public ListPreference(Context context) : base(context) { }
        internal string[] Entries;
        internal string[] EntryValues;

        public string Value
        {
            get => Store.GetString(Key, DefaultValue);
            set => Store.Edit().PutString(Key, value).Apply();
        }

        public string Entry => System.Array.IndexOf(EntryValues, Value) is int i && i >= 0 && i < Entries.Length ? Entries[i] : null;
        internal override string Shown => Entry ?? Value;
    }

    public class SwitchPreference : Preference
    {
        public SwitchPreference(Context context) : base(context) { }

        public bool Checked
        {
            get => Store.GetBoolean(Key, DefaultValue == "true");
            set => Store.Edit().PutBoolean(Key, value).Apply();
        }

        internal override void Persist(ISharedPreferencesEditor editor, string value) => editor.PutBoolean(Key, value == "true");
        internal override string Shown => Checked ? "on" : "off";
    }

    public class PreferenceFragment : Android.App.Fragment
    {
        readonly List<Preference> _preferences = new List<Preference>();

        /// <summary>
        /// Every element below the root becomes a preference, categories included; nothing here
        /// applies the defaults.
        /// </summary>
        public void AddPreferencesFromResource(int preferencesResId) => _preferences.AddRange(PreferenceManager.Parse(Activity, preferencesResId));
        public Preference FindPreference(string key) => _preferences.FirstOrDefault(p => p.Key == key);

        /// <summary>
        /// The inflater and container are ignored: this returns a list that prints the preferences,
        /// while Android inflates its own list layout.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) => new ListView(Activity, _preferences);

        // The preference list: each preference with its title, summary and value.
        class ListView : View
        {
            readonly List<Preference> _preferences;
            public ListView(Context context, List<Preference> preferences) : base(context) { _preferences = preferences; }

            internal override void Describe(StringBuilder sb, int depth)
            {
                if (Visibility != ViewStates.Visible)
                    return;
                foreach (var p in _preferences)
                    sb.Append(' ', depth * 2).AppendLine("pref " + p.Key + " \"" + p.Title + "\"" + (p.Shown == null ? "" : " = " + p.Shown) + (string.IsNullOrEmpty(p.Summary) ? "" : " (" + p.Summary + ")"));
            }
        }
    }
}
