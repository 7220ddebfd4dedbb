/*
 * HTTP AWPI server that polls its configured host and port once a second on a timer and maps each
 * outcome onto the base ConnectionStatus. Any HTTP answer counts as reachable, error statuses
 * included; only a failure with no response counts as down. DoTest runs the same single request on
 * demand.
 */
using System;
using System.Net;
using System.Threading;
using SelvoVan.AWPI.AWPIBase;
using SelvoVan.AWPI.AWPICommon;
using SelvoVan.AWPIConfiguration.AWPIBaseConfiguration;

namespace SelvoVan.AWPISHttpSocket.AWPISHttpSocket
{
    using AWPISHttpSocketConfiguration = SelvoVan.AWPISHttpSocket.AWPISHttpSocketConfiguration.AWPISHttpSocketConfiguration;

    /// <summary>
    /// Connected while an HTTP request to http://Host:Port/ gets an answer, checked at a fixed interval.
    /// </summary>
    public class AWPISHttpSocket : SelvoVan.AWPI.AWPIServer.AWPIServer, ITestableAWPIObject
    {
        private const int checkIntervalMs = 1000;
        private Timer checkTimer;

        public AWPISHttpSocket(AWPISHttpSocketConfiguration configuration)
            : base(configuration)
        {
        }

        public override void Start()
        {
            // A due time of 0 runs the first check at once. Later checks follow every
            // checkIntervalMs on thread-pool threads, so status events are raised off the caller's
            // thread.
            checkTimer = new Timer(state => Check(), null, 0, checkIntervalMs);
        }

        public override void Stop()
        {
            if (checkTimer != null)
            {
                checkTimer.Dispose();
            }
            // This is set after the timer is disposed, so a server that was Connected reports
            // Disconnected when it stops.
            ConnectionStatus = ConnectionStatus.Disconnected;
        }

        private void Check()
        {
            string error = Request((AWPISHttpSocketConfiguration)Configuration);
            ConnectionStatus = error == null ? ConnectionStatus.Connected : ConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Makes one request with the settings' configuration, or this server's own.
        /// </summary>
        public TestResultsEventArgs DoTest(TestSettings testSettings)
        {
            // Settings of another plug-in type, or null, fall back to this server's own
            // configuration; otherwise the request tries the Host and Port given in the test
            // settings.
            AWPISHttpSocketConfiguration configuration = testSettings.AwpiConfiguration as AWPISHttpSocketConfiguration ??
                                                         (AWPISHttpSocketConfiguration)Configuration;
            string error = Request(configuration);
            return error == null
                ? new TestResultsEventArgs(true, string.Format("The HTTP socket at {0}:{1} answered.", configuration.Host, configuration.Port))
                : new TestResultsEventArgs(false, error);
        }

        /// <returns>Null when the request is answered, else the error.</returns>
        private static string Request(AWPISHttpSocketConfiguration configuration)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/", configuration.Host, configuration.Port));
            request.Proxy = null;
            request.KeepAlive = false;
            // A silent host fails after 1000 ms, the same as the poll interval.
            request.Timeout = checkIntervalMs;
            try
            {
                request.GetResponse().Close();
            }
            catch (WebException exception)
            {
                // A WebException that carries a Response means the server answered with an error
                // status such as 404. That still counts as an answer, so the response is closed
                // and null is returned. Without a response, as when the connection is refused or
                // times out, the exception message is the error.
                if (exception.Response == null)
                {
                    return exception.Message;
                }
                exception.Response.Close();
            }
            return null;
        }
    }

    public class AWPISHttpSocketObjectFactory : IAWPIObjectFactory
    {
        public object CreateObject(AWPIBaseConfiguration configuration)
        {
            AWPISHttpSocketConfiguration httpSocketConfiguration = configuration as AWPISHttpSocketConfiguration;
            return httpSocketConfiguration == null ? null : new AWPISHttpSocket(httpSocketConfiguration);
        }
    }
}
