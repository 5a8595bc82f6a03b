// Stand-in for Xamarin.GooglePlayServices.Analytics' Android.Gms.Analytics: the tracker writes each hit to the log
// (Android.Util.Log) instead of sending it; nothing throws.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        static readonly GoogleAnalytics _instance = new GoogleAnalytics();

        public static GoogleAnalytics GetInstance(Context context) => _instance;
        /// <summary>
        /// The tracking id is ignored; the real NewTracker sends hits to that property.
        /// </summary>
        public Tracker NewTracker(string trackingId) => new Tracker();
    }

    public class Tracker : Java.Lang.Object
    {
        string _screenName;

        public void SetScreenName(string screenName) { _screenName = screenName; }

        public void Send(IDictionary<string, string> hit)
        {
            var fields = (hit ?? new Dictionary<string, string>()).Select(f => f.Key + "=" + f.Value);
            Android.Util.Log.Info("GAv4", string.Join(" ", fields.Prepend("&cd=" + _screenName)));
        }
    }

    // Hits use the Measurement Protocol's parameter names.
    public class HitBuilders
    {
        public class HitBuilder<T> : Java.Lang.Object where T : HitBuilder<T>
        {
            protected readonly Dictionary<string, string> Hit = new Dictionary<string, string>();

            protected T Set(string key, string value)
            {
                Hit[key] = value;
                return (T)this;
            }

            public IDictionary<string, string> Build() => new Dictionary<string, string>(Hit);
        }

        public class ScreenViewBuilder : HitBuilder<ScreenViewBuilder>
        {
            public ScreenViewBuilder() { Set("&t", "screenview"); }
        }

        public class EventBuilder : HitBuilder<EventBuilder>
        {
            public EventBuilder() { Set("&t", "event"); }
            public EventBuilder SetCategory(string category) => Set("&ec", category);
            public EventBuilder SetAction(string action) => Set("&ea", action);
            public EventBuilder SetLabel(string label) => Set("&el", label);
        }

        public class ExceptionBuilder : HitBuilder<ExceptionBuilder>
        {
            public ExceptionBuilder() { Set("&t", "exception"); }
            public ExceptionBuilder SetDescription(string description) => Set("&exd", description);
            public ExceptionBuilder SetFatal(bool fatal) => Set("&exf", fatal ? "1" : "0");
        }
    }
}
