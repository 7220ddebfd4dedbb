using System.Collections.Generic;
using SelvoVan.AWPI.AWPICommon;

namespace SelvoVan.AlarmWatchHealthMonitorSource
{
    /// <summary>
    /// Keeps the latest connection status of each AWPI server by name and publishes it, once
    /// started, through System.Diagnostics.Trace for the health monitor to read.
    /// </summary>
    public class MonitorSource
    {
        private Dictionary<string, ConnectionStatus> connectionStatus = new Dictionary<string, ConnectionStatus>();
        private bool started;

        public void Start()
        {
            lock (this)
            {
                started = true;
                Publish();
            }
        }

        public void SetConnectionStatus(Dictionary<string, ConnectionStatus> connectionStatus)
        {
            lock (this)
            {
                this.connectionStatus = connectionStatus;
                if (started)
                {
                    Publish();
                }
            }
        }

        private void Publish()
        {
            foreach (KeyValuePair<string, ConnectionStatus> serverStatus in connectionStatus)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Health monitor: server {0} is {1}", serverStatus.Key, serverStatus.Value));
            }
        }
    }
}
