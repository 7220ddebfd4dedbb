/*
 * Message-queue AWPI client. It reports its configured queue path through IMessageQueueProvider,
 * and between Start and Stop it holds that queue open for sending. On Start, the MSMQCommon base
 * creates the queue if it is absent and grants the default read and write rights to every user.
 * Its factory builds one only for a matching configuration type.
 */
using SelvoVan.AWPI.AWPIBase;
using SelvoVan.AWPI.AWPIClient;
using SelvoVan.AWPIConfiguration.AWPIBaseConfiguration;
using SelvoVan.MessageQueueProjects.MSMQCommon;

namespace SelvoVan.AWPICMessageQueue.AWPICMessageQueue
{
    using AWPICMessageQueueConfiguration = SelvoVan.AWPICMessageQueue.AWPICMessageQueueConfiguration.AWPICMessageQueueConfiguration;

    /// <summary>
    /// Offers its event queue at QueuePath, created when it is missing.
    /// </summary>
    public class AWPICMessageQueue : AWPIClient, IMessageQueueProvider
    {
        private AWPICMessageQueueConfiguration configuration;
        private MessageQueueSending eventQueue;

        public AWPICMessageQueue(AWPICMessageQueueConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public string MessageQueue
        {
            get
            {
                // The path comes from the configuration, so it is available before Start and after
                // Stop.
                return configuration.QueuePath;
            }
        }

        public override void Start()
        {
            eventQueue = new MessageQueueSending(configuration.QueuePath,
                                                 SelvoVan.MessageQueueProjects.MSMQCommon.MessageQueue.GetDefaultUserRights());
        }

        public override void Stop()
        {
            // The queue is null before Start and after an earlier Stop, so those calls do nothing.
            if (eventQueue != null)
            {
                eventQueue.Close();
                eventQueue = null;
            }
        }
    }

    public class AWPICMessageQueueObjectFactory : IAWPIObjectFactory
    {
        public object CreateObject(AWPIBaseConfiguration configuration)
        {
            AWPICMessageQueueConfiguration messageQueueConfiguration = configuration as AWPICMessageQueueConfiguration;
            // Returning null makes AWPIDiscovery offer the configuration to its next factory.
            return messageQueueConfiguration == null ? null : new AWPICMessageQueue(messageQueueConfiguration);
        }
    }
}
