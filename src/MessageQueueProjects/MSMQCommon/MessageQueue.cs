using System;
using System.IO;
using System.Messaging;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using SelvoVan.CommonNetworking;

namespace SelvoVan.MessageQueueProjects.MSMQCommon
{
    /// <summary>
    /// A queue opened by path, created when it doesn't exist yet and open to every user.
    /// </summary>
    public class MessageQueue
    {
        protected System.Messaging.MessageQueue queue;

        public MessageQueue(string path, MessageQueueAccessRights userRights)
        {
            if (!System.Messaging.MessageQueue.Exists(path))
            {
                System.Messaging.MessageQueue.Create(path);
            }
            queue = new System.Messaging.MessageQueue(path);
            try
            {
                queue.SetPermissions("Everyone", userRights);
            }
            catch (NotImplementedException)
            {
                // Mono keeps no permissions on its queues.
            }
        }

        /// <summary>
        /// The rights that every user gets on these queues.
        /// </summary>
        public static MessageQueueAccessRights GetDefaultUserRights()
        {
            return MessageQueueAccessRights.GenericRead | MessageQueueAccessRights.GenericWrite;
        }

        public void Close()
        {
            queue.Close();
        }
    }

    public class MessageQueueSending : MessageQueue
    {
        public MessageQueueSending(string path, MessageQueueAccessRights userRights)
            : base(path, userRights)
        {
        }

        /// <summary>
        /// Sends the message's XML under the label, to be received within the timeout.
        /// </summary>
        public void Send(string label, IMessage message, TimeSpan timeout)
        {
            MemoryStream body = new MemoryStream();
            new XmlSerializer(message.GetType()).Serialize(body, message);
            body.Position = 0;
            queue.Send(new Message { BodyStream = body, Label = label, TimeToBeReceived = timeout });
        }
    }

    /// <summary>
    /// Receives on a background thread and raises OnMessageReceived there with each message, read
    /// back into the IMessage class that its root element names.
    /// </summary>
    public class MessageQueueReceiving : MessageQueue
    {
        public MessageQueueReceiving(string path, MessageQueueAccessRights userRights)
            : base(path, userRights)
        {
        }

        public event MessageReceivedEvent OnMessageReceived;

        public void Start()
        {
            new Thread(Receive) { IsBackground = true }.Start();
        }

        private void Receive()
        {
            while (true)
            {
                Message message = queue.Receive();
                RaiseMessageReceived(message);
            }
        }

        private void RaiseMessageReceived(Message message)
        {
            try
            {
                message.BodyStream.Position = 0;
                XmlReader reader = XmlReader.Create(message.BodyStream);
                reader.MoveToContent();
                string rootName = reader.LocalName;
                Type type = Array.Find(typeof(IMessage).Assembly.GetTypes(),
                                       t => t.Name == rootName && typeof(IMessage).IsAssignableFrom(t));
                IMessage iMessage = (IMessage)new XmlSerializer(type).Deserialize(reader);
                OnMessageReceived?.Invoke(this, new MessageReceivedEventArgs(iMessage, message.Label));
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Message {0} not handled: {1}", message.Label, exception));
            }
        }
    }

    /// <summary>
    /// A receiving queue that admits one receiver only.
    /// </summary>
    public class MessageQueueReceivingSingleClient : MessageQueueReceiving
    {
        public MessageQueueReceivingSingleClient(string path, MessageQueueAccessRights userRights)
            : base(path, userRights)
        {
            queue.DenySharedReceive = true;
        }
    }

    /// <summary>
    /// The private request and reply queues of the server with an AdministrativeQueueIndex.
    /// </summary>
    public static class MessageQueueAdministrativeCommon
    {
        public static string GetRequestQueuePath(string machineName, int index)
        {
            return GetQueuePath(machineName, "AlarmWatchServerRequests", index);
        }

        public static string GetReplyQueuePath(string machineName, int index)
        {
            return GetQueuePath(machineName, "AlarmWatchServerReplies", index);
        }

        private static string GetQueuePath(string machineName, string name, int index)
        {
            // The queue provider reaches this machine only as ".".
            if (string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                machineName = ".";
            }
            return string.Format(@"{0}\private$\{1}{2}", machineName, name, index);
        }
    }
}
