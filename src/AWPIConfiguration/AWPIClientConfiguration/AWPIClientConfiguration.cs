/*
 * Base for client settings. XmlInclude lets XmlSerializer write and read the message-queue
 * subclass wherever this type is declared.
 */
using System.Xml.Serialization;
using SelvoVan.AWPICMessageQueue.AWPICMessageQueueConfiguration;

namespace SelvoVan.AWPIConfiguration.AWPIClientConfiguration
{
    [XmlInclude(typeof(AWPICMessageQueueConfiguration))]
    public class AWPIClientConfiguration : SelvoVan.AWPIConfiguration.AWPIBaseConfiguration.AWPIBaseConfiguration
    {
    }
}
