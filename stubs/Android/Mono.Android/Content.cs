// Stand-in for Mono.Android's Android.Content: Context and its wrappers, Intent, shared preferences persisted per name
// under the device's data folder, the clipboard and the dialog callback types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";
        public const string InputMethodService = "input_method";

        static Resources _resources;
        static readonly Dictionary<string, Java.Lang.Object> _services = new Dictionary<string, Java.Lang.Object>();

        public virtual Resources Resources => _resources ??= new Resources();
        internal static void ResetResources() => _resources = null;
        public virtual string PackageName => PackageManager.ManifestPackage;
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        public string GetString(int resId) => Resources.GetString(resId);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == LayoutInflaterService)
                return Android.Views.LayoutInflater.From(this);
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var s))
                {
                    var t = name switch
                    {
                        ClipboardService => typeof(ClipboardManager),
                        ConnectivityService => typeof(Android.Net.ConnectivityManager),
                        LocationService => typeof(Android.Locations.LocationManager),
                        InputMethodService => typeof(Android.Views.InputMethods.InputMethodManager),
                        _ => null
                    };
                    _services[name] = s = t == null ? null : (Java.Lang.Object)Activator.CreateInstance(t, true);
                }
                return s;
            }
        }

        public virtual void StartActivity(Intent intent) => StandIn.Device.Launch(this, intent, -1);
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// Returns the wrapper itself; Android returns the context it wraps.
        /// </summary>
        public Context BaseContext => this;
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTask = 0x00008000
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ExtraText = "android.intent.extra.TEXT";

        Bundle _extras;
        string _type;
        internal Type ComponentType;
        internal string Package;
        internal Intent Target;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras => _extras;

        Intent Put(string name, object value)
        {
            (_extras ??= new Bundle()).Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public string GetStringExtra(string name) => _extras?.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras?.Get(name) is bool b ? b : defaultValue;
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { _type = type; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        /// <summary>
        /// The target is kept aside here, while Android stores it as the
        /// android.intent.extra.INTENT extra.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER") { Target = target }.PutExtra("android.intent.extra.TITLE", title);

        /// <summary>
        /// Android's Intent.toString has another form, so these strings do not match the
        /// platform's.
        /// </summary>
        public override string ToString() =>
            string.Join(" ", new[] { Action, Data?.ToString(), _type, Package }.Where(s => s != null))
            + (_extras == null ? "" : " " + _extras)
            + (Target == null ? "" : " [" + Target + "]");
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor
    {
        void Apply();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    // One store per name, kept in memory and written as a JSON file under the data folder on every Apply.
    internal class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> _stores = new Dictionary<string, SharedPreferences>();
        readonly string _file;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> _listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        SharedPreferences(string name)
        {
            // JSON here, where Android keeps each store as an XML file under shared_prefs.
            _file = Path.Combine(StandIn.Device.DataDir, "shared_prefs", name + ".json");
            if (File.Exists(_file))
                foreach (var p in JObject.Parse(File.ReadAllText(_file)).Properties())
                    _values[p.Name] = p.Value.Type switch
                    {
                        JTokenType.Boolean => (bool)p.Value,
                        JTokenType.Integer => (int)p.Value,
                        _ => (object)(string)p.Value
                    };
        }

        internal static SharedPreferences Get(string name)
        {
            lock (_stores)
            {
                if (!_stores.TryGetValue(name, out var s))
                    _stores[name] = s = new SharedPreferences(name);
                return s;
            }
        }

        internal static void Reset()
        {
            lock (_stores)
                _stores.Clear();
        }

        T Read<T>(string key, T defValue)
        {
            // A value of another type gives the default here; Android throws ClassCastException.
            lock (_values)
                return _values.TryGetValue(key, out var v) && v is T t ? t : defValue;
        }

        public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }
        public ISharedPreferencesEditor Edit() => new Editor(this);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public string GetString(string key, string defValue) => Read(key, defValue);
        /// <summary>
        /// Held strongly here; Android keeps these listeners weakly, so there one with no other
        /// reference can stop being called.
        /// </summary>
        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (_listeners) if (!_listeners.Contains(listener)) _listeners.Add(listener); }
        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (_listeners) _listeners.Remove(listener); }

        /// <summary>
        /// Writes the file before Apply returns, where Android writes it in the background.
        /// </summary>
        void Save(Dictionary<string, object> changes)
        {
            var changed = new List<string>();
            string json;
            lock (_values)
            {
                foreach (var c in changes)
                {
                    if (c.Value == null ? !_values.Remove(c.Key) : _values.TryGetValue(c.Key, out var old) && Equals(old, c.Value))
                        continue;
                    if (c.Value != null)
                        _values[c.Key] = c.Value;
                    changed.Add(c.Key);
                }
                json = JsonConvert.SerializeObject(_values);
            }
            lock (_file)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                File.WriteAllText(_file, json);
            }
            ISharedPreferencesOnSharedPreferenceChangeListener[] listeners;
            lock (_listeners)
                listeners = _listeners.ToArray();
            foreach (var key in changed)
                foreach (var l in listeners)
                    StandIn.Device.RunOnUi(() => l.OnSharedPreferenceChanged(this, key));
        }

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _store;
            Dictionary<string, object> _changes = new Dictionary<string, object>();
            public Editor(SharedPreferences store) { _store = store; }

            ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }

            public void Apply()
            {
                var changes = _changes;
                _changes = new Dictionary<string, object>();
                _store.Save(changes);
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
        }
    }

    public class ClipData : Java.Lang.Object
    {
        /// <summary>
        /// Label and text are dropped; Android's clip keeps both.
        /// </summary>
        public static ClipData NewPlainText(string label, string text) => new ClipData();
    }

    public class ClipboardManager : Java.Lang.Object
    {
        internal ClipboardManager() { }
        public ClipData PrimaryClip { get; set; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}
