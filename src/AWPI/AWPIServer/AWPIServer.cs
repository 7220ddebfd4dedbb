/*
 * Base for AWPI server plug-ins. It keeps the configuration it was built with and turns the
 * ConnectionStatus changes that subclasses make into OnConnectionEvent notifications, while each
 * subclass supplies Start and Stop.
 */
using SelvoVan.AWPI.AWPICommon;
using SelvoVan.AWPIConfiguration.AWPIServerConfiguration;

namespace SelvoVan.AWPI.AWPIServer
{
    /// <summary>
    /// An AWPI server plug-in; OnConnectionEvent is raised whenever its ConnectionStatus changes.
    /// </summary>
    public abstract class AWPIServer
    {
        private ConnectionStatus connectionStatus = ConnectionStatus.Disconnected;

        protected AWPIServer(AWPIServerConfiguration configuration)
        {
            Configuration = configuration;
        }

        public event ConnectionEvent OnConnectionEvent;

        public AWPIServerConfiguration Configuration { get; private set; }

        public ConnectionStatus ConnectionStatus
        {
            get
            {
                return connectionStatus;
            }
            protected set
            {
                // An unchanged value raises nothing, so repeated checks that find the same state
                // stay silent. Because the field starts as Disconnected, a first Disconnected
                // report is silent too.
                if (connectionStatus != value)
                {
                    connectionStatus = value;
                    OnConnectionEvent?.Invoke(new ConnectionEventArgs(value));
                }
            }
        }

        public abstract void Start();

        public abstract void Stop();
    }
}
