// Stand-in for Xamarin.GooglePlayServices.Base's Android.Gms.Common and .Common.Apis: Play services are reported
// installed; the API client is a builder that keeps nothing.
using Android.Content;
using Android.Support.V4.App;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Always Success in this stub; Play services reports whether the services are missing, out
        /// of date or disabled on the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object
    {
    }

    public class Scope : Java.Lang.Object
    {
        public Scope(string scopeUri) { }
    }

    // A status code as Google's CommonStatusCodes / GoogleSignInStatusCodes give it (0 success, 12501 sign-in cancelled).
    public class Statuses : Java.Lang.Object
    {
        public Statuses(int statusCode) { StatusCode = statusCode; }
        public int StatusCode { get; }
        public bool IsSuccess => StatusCode == 0;
        public override string ToString() => "Status{statusCode=" + StatusCode + "}";
    }

    public class GoogleApiClient : Java.Lang.Object
    {
        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }
            public Builder EnableAutoManage(FragmentActivity fragmentActivity, IOnConnectionFailedListener unresolvedConnectionFailedListener) => this;
            public Builder AddApi(Api api, Java.Lang.Object options) => this;
            public Builder AddScope(Scope scope) => this;
            public GoogleApiClient Build() => new GoogleApiClient();
        }
    }
}
