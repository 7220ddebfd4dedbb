/*
 * Defines the settings every AWPI server has: a list of listeners, each naming a client by
 * UniqueId, which starts empty for a new server configuration.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelvoVan.AWPISHttpSocket.AWPISHttpSocketConfiguration;

namespace SelvoVan.AWPIConfiguration.AWPIServerConfiguration
{
    /// <summary>
    /// Lets XmlSerializer write and read an AWPISHttpSocketConfiguration where this type is
    /// declared.
    /// </summary>
    [XmlInclude(typeof(AWPISHttpSocketConfiguration))]
    public class AWPIServerConfiguration : SelvoVan.AWPIConfiguration.AWPIBaseConfiguration.AWPIBaseConfiguration
    {
        public AWPIServerConfiguration()
        {
            Listeners = new List<Listener>();
        }

        public List<Listener> Listeners { get; set; }
    }

    /// <summary>
    /// Names by UniqueId an AWPI client that listens to the server.
    /// </summary>
    public class Listener
    {
        public Guid UniqueId { get; set; }
    }
}
