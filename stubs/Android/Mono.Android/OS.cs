// Stand-in for Mono.Android's Android.OS, Android.Net, Android.Locations and Android.Provider: bundles, the build version,
// connectivity from the device's online switch and the location set on the device.
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        LollipopMr1 = 22,
        M = 23
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always M, whatever the device; Android reports the API level of the device it runs
            /// on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        internal void Put(string key, object value) => _values[key] = value;
        internal object Get(string key) => _values.TryGetValue(key, out var v) ? v : null;
        public string GetString(string key) => Get(key) as string;
        public int GetInt(string key) => Get(key) is int i ? i : 0;
        public override string ToString() => "{" + string.Join(", ", _values.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _s;
        Uri(string s) { _s = s; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => _s;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }
        public NetworkInfo ActiveNetworkInfo => StandIn.Device.Online ? new NetworkInfo() : null;
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    // Every provider is on when the device has a location and off when it has none.
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        internal LocationManager() { }
        /// <summary>
        /// The provider argument is ignored here, while Android answers for the named provider.
        /// </summary>
        public bool IsProviderEnabled(string provider) => StandIn.Device.DeviceLocation != null;
        public Location GetLastKnownLocation(string provider) => StandIn.Device.DeviceLocation;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}
