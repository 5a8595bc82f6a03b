// The start program: stands in for the phone that starts the app. It starts the Android stand-in on the app's
// assembly, which opens the launcher activity, prints the screen, then runs the device's commands read from
// standard input until "quit" or the end of input.
using System;

namespace Velrevel.Host
{
    public static class Program
    {
        public static void Main()
        {
            StandIn.Device.Start(typeof(Velrevel.droid.Resource).Assembly);
            Console.WriteLine(StandIn.Device.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine(StandIn.Device.Command(line.Trim()));
                }
            }
            StandIn.Device.Stop();
        }
    }
}
