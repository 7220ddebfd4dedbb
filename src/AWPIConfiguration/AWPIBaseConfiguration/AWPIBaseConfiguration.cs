using System;
using System.Xml.Serialization;
using SelvoVan.AEObjects;
using SelvoVan.AWPICMessageQueue.AWPICMessageQueueConfiguration;
using SelvoVan.AWPISHttpSocket.AWPISHttpSocketConfiguration;

namespace SelvoVan.AWPIConfiguration.AWPIBaseConfiguration
{
    /// <summary>
    /// The settings of one AWPI server or client; the configuration file and the messages
    /// read each as the plug-in class that it names.
    /// </summary>
    [XmlInclude(typeof(AWPIServerConfiguration.AWPIServerConfiguration))]
    [XmlInclude(typeof(AWPIClientConfiguration.AWPIClientConfiguration))]
    [XmlInclude(typeof(AWPISHttpSocketConfiguration))]
    [XmlInclude(typeof(AWPICMessageQueueConfiguration))]
    public class AWPIBaseConfiguration : IUniqueObject
    {
        public Guid UniqueId { get; set; }

        public string Name { get; set; }
    }
}
