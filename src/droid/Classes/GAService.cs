/*
 * Holds one analytics tracker for the app behind a single shared instance. Initialize creates the
 * tracker once. Every tracking method builds a hit and passes it through Send, which takes the
 * lock, does nothing while no tracker exists and swallows any exception.
 */
using System;
using Android.Content;
using Android.Gms.Analytics;

namespace Velrevel.droid.Classes
{
    /// <summary>
    /// Google Analytics for the whole app. Before Initialize it sends nothing; it never throws and
    /// may be called from any thread.
    /// </summary>
    public class GAService
    {
        private const string TrackingId = "UA-00000000-0";
        private static readonly GAService _instance = new GAService();
        /// <summary>
        /// Guards _tracker so that Initialize and hits from different threads never overlap.
        /// </summary>
        private readonly object _lock = new object();
        private Tracker _tracker;

        public static GAService GetGASInstance()
        {
            return _instance;
        }

        public void Initialize(Context context)
        {
            try
            {
                lock (_lock)
                {
                    // Repeated calls keep the first tracker.
                    _tracker = _tracker ?? GoogleAnalytics.GetInstance(context).NewTracker(TrackingId);
                }
            }
            catch
            {
            }
        }

        public void TrackAppPage(string page)
        {
            Send(tracker =>
            {
                tracker.SetScreenName(page);
                tracker.Send(new HitBuilders.ScreenViewBuilder().Build());
            });
        }

        public void TrackAppEvent(string category, string label)
        {
            // The category is also used as the action.
            Send(tracker => tracker.Send(new HitBuilders.EventBuilder().SetCategory(category).SetAction(category).SetLabel(label).Build()));
        }

        public void TrackAppException(string description, Exception exception)
        {
            // A null exception still sends the description, followed by ": " and nothing else.
            Send(tracker => tracker.Send(new HitBuilders.ExceptionBuilder().SetDescription(description + ": " + exception?.Message).SetFatal(false).Build()));
        }

        private void Send(Action<Tracker> send)
        {
            try
            {
                lock (_lock)
                {
                    if (_tracker != null)
                    {
                        send(_tracker);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
