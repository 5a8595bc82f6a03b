// Stand-in internals: the phone itself. One UI thread with a queue and a SynchronizationContext, the activity back
// stack, the driving commands of the README's command table and the screen printer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Preferences;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static class Device
    {
        static BlockingCollection<Action> _queue;
        static Thread _ui;
        static readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
        static long _lastActive;
        static int _running;
        static int _requests; // the app's HTTP requests on their way, from System.Net.Http's diagnostic events
        static IDisposable _http;
        static readonly List<Activity> _stack = new List<Activity>();
        static readonly List<string> _notes = new List<string>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static Assembly App;

        public static bool IsUiThread => Thread.CurrentThread == _ui;
        public static Activity CurrentActivity => _stack.LastOrDefault();
        public static Context AppContext { get; private set; }
        public static string DataDir { get; private set; }
        public static bool Online { get; set; } = true;
        public static Location DeviceLocation { get; set; }

        public static void Start(Assembly app)
        {
            App = app;
            _http ??= System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            DataDir = Environment.GetEnvironmentVariable("ANDROID_DATA");
            if (string.IsNullOrEmpty(DataDir))
                DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".velrevel-device");
            Directory.CreateDirectory(DataDir);
            ResourceTable.Reset();
            SharedPreferences.Reset();
            // Each start fixes the default locale to ru-RU, whatever the host's culture, where
            // Android takes it from the device's language setting.
            Java.Util.Locale.Default = new Java.Util.Locale("ru", "RU");
            Context.ResetResources();
            _stack.Clear();
            Dialogs.Clear();
            _notes.Clear();
            Online = true;
            DeviceLocation = null;
            AppContext = new Application();
            _queue = new BlockingCollection<Action>();
            _ui = new Thread(Loop) { IsBackground = true, Name = "UI" };
            _ui.Start();
            var main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Post(() => Launch(AppContext, new Intent(AppContext, main), -1));
            WaitIdle(20000);
        }

        public static void Stop()
        {
            _queue?.CompleteAdding();
            if (!IsUiThread)
                _ui?.Join();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref _running);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An exception from a queued action is only noted and the loop goes on, so the
                    // app keeps running; on Android an uncaught exception on the main thread ends
                    // the process.
                    Crash(e);
                }
                finally
                {
                    Interlocked.Decrement(ref _running);
                    _lastActive = _clock.ElapsedMilliseconds;
                }
            }
        }

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        static void Crash(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            Note("crash: " + e.GetType().FullName + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        public static void Post(Action action)
        {
            _lastActive = _clock.ElapsedMilliseconds;
            try
            {
                _queue.Add(action);
            }
            catch (InvalidOperationException)
            {
            }
        }

        public static void RunOnUi(Action action)
        {
            if (IsUiThread)
                action();
            else
                Post(action);
        }

        // Runs the action on the UI thread and waits for it; its exception comes back to the caller.
        static void Invoke(Action action)
        {
            if (IsUiThread)
            {
                action();
                return;
            }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            });
            done.Wait();
            if (error != null)
                throw error;
        }

        // Busy while the UI queue runs, a request is out, or pool work (a reply being read) waits for a thread.
        static void WaitIdle(int maxMs)
        {
            var end = _clock.ElapsedMilliseconds + maxMs;
            while (_clock.ElapsedMilliseconds < end
                && (_queue.Count > 0 || _running > 0 || _requests > 0 || ThreadPool.PendingWorkItemCount > 0 || _clock.ElapsedMilliseconds - _lastActive < 500))
                Thread.Sleep(20);
        }

        // Counts requests from start to reply, so a command waits for the replies as a user waits for the screen.
        class HttpWatch : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(System.Diagnostics.DiagnosticListener l)
            {
                if (l.Name == "HttpHandlerDiagnosticListener")
                    l.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref _requests);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                {
                    Interlocked.Decrement(ref _requests);
                    _lastActive = _clock.ElapsedMilliseconds;
                }
            }

            public void OnCompleted() { }
            public void OnError(Exception e) { }
        }

        public static void Note(string line)
        {
            lock (_notes)
                _notes.Add(line);
        }

        // ---------------- activities ----------------

        internal static void Launch(Context from, Intent intent, int requestCode)
        {
            if (intent.ComponentType == null)
            {
                if (intent.Package != null)
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                Note("opened: " + intent);
                return;
            }
            var caller = from as Activity;
            Post(() =>
            {
                var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
                activity.Intent = intent;
                activity.Caller = requestCode >= 0 ? caller : null;
                activity.RequestCode = requestCode;
                if (intent.Flags.HasFlag(ActivityFlags.ClearTask | ActivityFlags.NewTask))
                    foreach (var a in _stack.ToArray().Reverse())
                        Remove(a, false);
                var below = CurrentActivity;
                below?.Pause();
                _stack.Add(activity);
                activity.Create();
                if (below != null && below.GetType().GetCustomAttribute<ActivityAttribute>(false)?.NoHistory == true)
                    Remove(below, false);
            });
        }

        internal static void Finish(Activity activity) => Post(() => Remove(activity, true));

        static void Remove(Activity activity, bool resumeBelow)
        {
            var i = _stack.IndexOf(activity);
            if (i < 0)
                return;
            var top = i == _stack.Count - 1;
            activity.Pause();
            _stack.RemoveAt(i);
            activity.Destroy();
            foreach (var d in Dialogs.Where(d => d.Owner == activity).ToList())
                Dialogs.Remove(d);
            if (activity.Caller != null && _stack.Contains(activity.Caller))
                activity.Caller.Deliver(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (top && resumeBelow)
                CurrentActivity?.Resume();
        }

        // ---------------- driving ----------------

        public static string Command(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0 && words[0] == "quit")
            {
                Stop();
                return "";
            }
            try
            {
                // The target is looked up first (a wrong one is an "error:"), then the tap runs as a UI message, so
                // what the app throws is a "crash:".
                Action tap = null;
                if (words.Length > 0 && words[0] == "wait")
                    Thread.Sleep(int.Parse(words[1]));
                else if (words.Length > 0 && words[0] != "screen")
                    Invoke(() => tap = Target(words, words.Length > 2 ? line.Substring(line.IndexOf(words[1], line.IndexOf(' ')) + words[1].Length).Trim() : ""));
                if (tap != null)
                    Post(tap);
            }
            catch (Exception e)
            {
                Note("error: " + e.Message);
            }
            WaitIdle(20000);
            return Screen();
        }

        // rest: the words after the second one, e.g. the text of "type ID TEXT".
        static Action Target(string[] w, string rest)
        {
            var activity = CurrentActivity;
            var dialog = TopDialog;
            if (activity == null && w[0] != "location" && w[0] != "offline" && w[0] != "online")
                throw new ArgumentException("no activity");
            switch (w[0])
            {
                case "click":
                    var view = Find(w[1]);
                    return () => Tap(view);
                case "type":
                    var field = (TextView)Find(w[1]);
                    return () => field.Text = rest;
                case "enter":
                    var input = (TextView)Find(w[1]);
                    return () => input.PerformEditorAction();
                case "row":
                    var row = ((RecyclerView)Find(w[1])).RowView(int.Parse(w[2]));
                    var target = w.Length > 3 ? FindIn(row, Id(w[3])) ?? throw new ArgumentException("no view " + w[3] + " in row " + w[2]) : row;
                    return () => Tap(target);
                case "menu":
                    var item = activity.MenuItem(w[1] == "home" ? Android.Resource.Id.Home : Id(w[1]));
                    return () => activity.OnOptionsItemSelected(item);
                case "dialog":
                    return (dialog ?? throw new ArgumentException("no dialog")).Choose(w[1]);
                case "pref":
                    return () => PreferenceManager.SetFromDevice(w[1], rest);
                case "marker":
                    return () => Maps.TapMarker(int.Parse(w[1]));
                case "back":
                    return dialog != null ? dialog.Dismiss : activity.OnBackPressed;
                case "location":
                    DeviceLocation = new Location(LocationManager.GpsProvider)
                    {
                        Latitude = double.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture),
                        Longitude = double.Parse(w[2], System.Globalization.CultureInfo.InvariantCulture)
                    };
                    return null;
                case "offline":
                case "online":
                    Online = w[0] == "online";
                    return null;
            }
            throw new ArgumentException("unknown command " + w[0]);
        }

        // A tap reaches the nearest view that takes clicks, as Android passes a touch on to a clickable parent.
        static void Tap(View v)
        {
            while (v != null && !v.PerformClick())
                v = v.Parent;
        }

        static int Id(string name) => ResourceTable.IdOf("id", name) is int id && id != 0 ? id : throw new ArgumentException("no id " + name);

        static Dialog TopDialog => Dialogs.LastOrDefault(d => d.Owner == CurrentActivity);

        // A view by id name: in the open dialog, which covers the activity, then in the current activity's visible views.
        static View Find(string name)
        {
            var id = Id(name);
            return FindIn(TopDialog?.Content, id) ?? FindIn(CurrentActivity?.ContentRoot, id) ?? throw new ArgumentException("no visible view " + name);
        }

        static View FindIn(View view, int id)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return null;
            if (view.Id == id)
                return view;
            if (view is ViewGroup g)
                for (var i = 0; i < g.ChildCount; i++)
                    if (FindIn(g.GetChildAt(i), id) is View v)
                        return v;
            return null;
        }

        public static string Screen()
        {
            var sb = new StringBuilder();
            Invoke(() =>
            {
                var activity = CurrentActivity;
                if (activity == null)
                    sb.AppendLine("(no activity)");
                else
                    activity.Describe(sb);
                TopDialog?.Describe(sb);
            });
            lock (_notes)
            {
                foreach (var n in _notes)
                    sb.AppendLine(n);
                _notes.Clear();
            }
            return sb.ToString();
        }
    }
}
