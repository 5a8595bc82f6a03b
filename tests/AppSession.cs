using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velrevel.Tests
{
    /// <summary>
    /// One run of the app as a user has it: a fresh backend replacement on a free loopback port, and the
    /// device started with a fresh data folder on the app's launcher activity. Commands are the device's.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        private readonly string _dataDir = Directory.CreateTempSubdirectory("velrevel-device").FullName;
        private readonly int _port;

        public string Screen { get; private set; }

        public AppSession(params string[] environment)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Each run of the server's entry point keeps its own data, so sessions don't share accounts or stock.
            var server = Assembly.Load("Server").EntryPoint;
            new Thread(() => server.Invoke(null, new object[] { new[] { port.ToString() } })) { IsBackground = true }.Start();
            for (int i = 0; i < 100 && !Listening(port); i++)
                Thread.Sleep(50);
            Thread.Sleep(200);

            Environment.SetEnvironmentVariable("VELREVEL_API_URL", "http://127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("ANDROID_DATA", _dataDir);
            foreach (var pair in new[] { "GOOGLE_ACCOUNT", "FACEBOOK_ACCOUNT" })
                Environment.SetEnvironmentVariable(pair, null);
            foreach (var pair in environment)
                Environment.SetEnvironmentVariable(pair.Split('=')[0], pair.Split('=', 2)[1]);
            Device.Start(typeof(Velrevel.droid.Resource).Assembly);
            Screen = Device.Screen();
        }

        /// <summary>Runs the commands in turn and returns the screen after the last.</summary>
        public string Run(params string[] commands)
        {
            foreach (var command in commands)
                Screen = Device.Command(command);
            return Screen;
        }

        /// <summary>Runs the commands, then waits (up to 10 s) until the screen shows the text, as a user waits
        /// for a list that comes after a pause, e.g. the type-ahead's.</summary>
        public string RunUntil(string text, params string[] commands)
        {
            Run(commands);
            for (int i = 0; i < 50 && !Screen.Contains(text); i++)
                Run("wait 200");
            return Screen;
        }

        /// <summary>Points the app at a closed port, as when the backend can't be reached though the device is
        /// online, or back at the backend.</summary>
        public void BackendReachable(bool reachable)
        {
            Environment.SetEnvironmentVariable("VELREVEL_API_URL", "http://127.0.0.1:" + (reachable ? _port : 1));
        }

        // Looks for the listening socket rather than connecting to it: a connection that reaches HttpListener while
        // it is still starting crashes it.
        private static bool Listening(int port)
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(endPoint => endPoint.Port == port);
        }

        public void Dispose()
        {
            Device.Stop();
            Directory.Delete(_dataDir, true);
        }
    }
}
