using SelvoVan.AWPIConfiguration.AWPIServerConfiguration;

namespace SelvoVan.AWPISHttpSocket.AWPISHttpSocketConfiguration
{
    /// <summary>
    /// The HTTP socket server at http://Host:Port/.
    /// </summary>
    public class AWPISHttpSocketConfiguration : AWPIServerConfiguration
    {
        public string Host { get; set; }

        public int Port { get; set; }
    }
}
