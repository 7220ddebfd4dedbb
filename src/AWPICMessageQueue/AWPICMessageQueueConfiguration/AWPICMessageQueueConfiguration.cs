using SelvoVan.AWPIConfiguration.AWPIClientConfiguration;

namespace SelvoVan.AWPICMessageQueue.AWPICMessageQueueConfiguration
{
    /// <summary>
    /// The message-queue client whose event queue is at QueuePath.
    /// </summary>
    public class AWPICMessageQueueConfiguration : AWPIClientConfiguration
    {
        public string QueuePath { get; set; }
    }
}
