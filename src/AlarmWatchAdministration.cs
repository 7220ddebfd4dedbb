/*
 * Receives administrative request messages from a local request queue, dispatches each one by its
 * concrete message type to the matching method on the server object, and sends any non-null reply
 * to a reply queue. The constructor builds both queues from the machine name and the configured
 * administrative queue index, and Start must be called afterwards before any request is handled.
 * The request's label travels with each reply and is also handed to the server for event-queue
 * requests. Event-queue responses can also be sent through a separate public handler, which uses
 * each response's ReturnAddress as the label.
 */
using System;
using System.Linq;
using SelvoVan.AlarmWatchServer.AlarmWatchServerConfiguration;
using SelvoVan.MessageQueueProjects.MSMQCommon;
using SelvoVan.AEObjects;
using SelvoVan.AlarmWatchManagerAPI;
using SelvoVan.AWPIConfiguration.AWPIServerConfiguration;
using SelvoVan.CommonNetworking;
using SelvoVan.AWPI.AWPIClient;
using SelvoVan.XmlObjectInterfaceVersion1_3;
using System.Globalization;
using System.Threading;

namespace SelvoVan.AlarmWatchServer
{
    public class AlarmWatchAdministration
    {
        private MessageQueueReceivingSingleClient messageQueueRequests = null;
        private MessageQueueSending messageQueueReplies = null;
        private AlarmWatchServer alarmWatchServer = null;
	private CultureInfo cultureInfo = null;
        /// <summary>
        /// Used for every reply send, whether it comes from ParseRequest or from the event-queue
        /// response handler.
        /// </summary>
        private readonly TimeSpan replyMessageTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Both queue paths use the same AdministrativeQueueIndex, so a request queue and its reply
        /// queue form a pair on this machine.
        /// </summary>
        public AlarmWatchAdministration(AlarmWatchServer alarmWatchServer, CultureInfo cultureInfo)
        {
            this.alarmWatchServer = alarmWatchServer;
	    this.cultureInfo = cultureInfo;

            //Create a message queue to receive request messages from
            messageQueueRequests = new MessageQueueReceivingSingleClient(
                MessageQueueAdministrativeCommon.GetRequestQueuePath(Environment.MachineName, alarmWatchServer.AlarmWatchServerConfig.AdministrativeQueueIndex),
                MessageQueue.GetDefaultUserRights());

            //Create a message queue to send replies to
            messageQueueReplies = new MessageQueueSending(
                MessageQueueAdministrativeCommon.GetReplyQueuePath(Environment.MachineName, alarmWatchServer.AlarmWatchServerConfig.AdministrativeQueueIndex),
                MessageQueue.GetDefaultUserRights());
        }

        internal void Start()
    	{
            //Listen for incoming messages
            messageQueueRequests.OnMessageReceived += new CommonNetworking.MessageReceivedEvent(messageQueueRequests_OnMessageReceived);
            // The handler is attached before receiving starts, so the first incoming message
            // already has a subscriber.
            messageQueueRequests.Start();
        }

        private void messageQueueRequests_OnMessageReceived(object sender, MessageReceivedEventArgs eventArgs)
        {
            //Who is asking for data
            ParseRequest(eventArgs.Message, eventArgs.Label);
        }

        /// <summary>
        /// Unknown message types match no branch, leave replyMessage null and get no reply.
        /// </summary>
        private void ParseRequest(IMessage iMessage, string label)
        {
            //Try to parse out the request
            IMessage replyMessage = null;

	    // The configured culture is applied to the thread that raises the receive event, on every
	    // request, so the server methods called below run under it.
	    Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = cultureInfo;
	    // In .NET Framework a thread's Name can be set only once, so it is assigned only when it
	    // is still null.
	    if (Thread.CurrentThread.Name == null)
	    {
	        Thread.CurrentThread.Name = "AlarmWatchAdministrationParserRequest";
	    }

            //By requested data
            if (iMessage is GetUserStatusRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.ReplyToGetUserStatus((GetUserStatusRequestMessage)iMessage);
            }
            else if (iMessage is AddUserRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.AddUser((AddUserRequestMessage)iMessage);
            }
            else if (iMessage is GetListenerRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.GetListeners((GetListenerRequestMessage)iMessage);
            } 
            else if (iMessage is GetEventQueuesRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.RequestEventQueues(label, (GetEventQueuesRequestMessage)iMessage);       
            }
            else if (iMessage is GetClientsRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.GetClients((GetClientsRequestMessage)iMessage);
            }
            else if (iMessage is UpdateListenerConfigurationRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.UpdateListenerConfiguration((UpdateListenerConfigurationRequestMessage)iMessage);
            }
            else if (iMessage is GetConfigurationRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.GetConfiguration((GetConfigurationRequestMessage)iMessage);
            }
            else if (iMessage is UpdateAWPIObjectRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.UpdateAWPIObject((UpdateAWPIObjectRequestMessage)iMessage);
            }
            else if (iMessage is UpdateUserRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.UpdateUser((UpdateUserRequestMessage)iMessage);
            }
            else if (iMessage is RemoveAWPIObjectRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.RemoveAWPIObject((RemoveAWPIObjectRequestMessage)iMessage);
            }
            else if (iMessage is PingMessage)
            {
                // A ping only refreshes the connection status; replyMessage stays null, so nothing
                // is sent back.
                alarmWatchServer.UpdateConnectionStatus();
            }
            else if (iMessage is GetAWPIUpdatesRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.RegisterAWPIUpdatesClient((GetAWPIUpdatesRequestMessage)iMessage);
            }
            else if (iMessage is TestServerSettingsRequestMessage)
            {
                //Set the reply message
                replyMessage = alarmWatchServer.TestServerSettings((TestServerSettingsRequestMessage)iMessage);
            }

            //Reply with the data
            if (replyMessage != null)
            {
                // The request's label is reused as the reply's label. This is the same field that
                // carries ReturnAddress in the event-queue response handler.
                messageQueueReplies.Send(label, replyMessage, replyMessageTimeout);
            }
        }

        /// <summary>
        /// This public handler is not subscribed anywhere in this class, so whoever owns the client
        /// configuration must attach it. It shares the reply queue and timeout with ParseRequest.
        /// </summary>
        public void awpiClientConfiguration_OnGetEventQueuesResponseReceivedEvent(object sender, GetEventQueuesResponseMessage responseMessage)
        {
            //Send the reply back to the originating client
            //The return address is really the label of the outgoing message
            messageQueueReplies.Send(responseMessage.ReturnAddress, responseMessage, replyMessageTimeout);
        }
    }
}
