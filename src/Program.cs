using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace SelvoVan.AlarmWatchServer
{
    /// <summary>
    /// Starts the server: args[0] is the configuration file, args[1] the configuration object
    /// (AWPI plug-in) directory, the program's own folder when it is left out.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            string configurationObjectDirectory = args.Length > 1 ? args[1] : AppDomain.CurrentDomain.BaseDirectory;
            AlarmWatchServer alarmWatchServer = new AlarmWatchServer(args[0], configurationObjectDirectory, CultureInfo.CurrentCulture);
            alarmWatchServer.Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
