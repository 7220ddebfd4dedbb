/*
 * Response messages for version 1.3 of the XML object interface, with their status enums. Every
 * response derives from UserStatusResponseMessage, so each one reports how the caller's
 * credentials were judged. ResponseMessage adds a ResponseMessageStatus on top of that. Each
 * concrete class has a public parameterless constructor, which XmlSerializer needs to rebuild it
 * from the queue, and a constructor that sets every field for the sending side.
 */
using System.Collections.Generic;
using SelvoVan.AlarmWatchManagerAPI;
using SelvoVan.AWPI.AWPICommon;
using SelvoVan.AWPIConfiguration.AWPIBaseConfiguration;
using SelvoVan.CommonNetworking;

namespace SelvoVan.XmlObjectInterfaceVersion1_3
{
    public enum ResponseMessageStatus
    {
        /// <summary>
        /// This is the only member, and as value 0 it is also the default, so a response read
        /// without this element still shows Success.
        /// </summary>
        Success
    }

    /// <summary>
    /// XmlSerializer writes enum members by name, so renaming any member here or in the other enums
    /// changes the XML that clients must read.
    /// </summary>
    public enum AddUserStatus
    {
        /// <summary>
        /// As the first member, this is the value AddUserStatus holds in a response built with the
        /// parameterless constructor.
        /// </summary>
        UserNotAdded,
        UserAdded,
        UserExists,
        UnauthorizedUserPermissionsRequested,
        UnspecifiedError
    }

    public enum EventQueueStatus
    {
        /// <summary>
        /// This is the value EventQueueStatus holds when a response or an EventQueue sets none.
        /// </summary>
        QueueNotFoundOrOpened,
        QueueLocated,
        InvalidUser,
        InvalidApplicationSettings,
        NoStationName,
        NoClientListeners,
        EmptyClientListeners
    }

    /// <summary>
    /// One entry of GetEventQueuesResponseMessage: a Name and a MessageQueue path, each with its
    /// own queue status and user status.
    /// </summary>
    public class EventQueue
    {
        /// <summary>
        /// XmlSerializer needs this constructor to read list items.
        /// </summary>
        public EventQueue()
        {
        }

        public EventQueue(string name, string messageQueue, EventQueueStatus eventQueueStatus, UserStatus userStatus)
        {
            Name = name;
            MessageQueue = messageQueue;
            EventQueueStatus = eventQueueStatus;
            UserStatus = userStatus;
        }

        public string Name { get; set; }

        public string MessageQueue { get; set; }

        public EventQueueStatus EventQueueStatus { get; set; }

        public UserStatus UserStatus { get; set; }
    }

    /// <summary>
    /// A response that carries the caller's UserStatus.
    /// </summary>
    public abstract class UserStatusResponseMessage : IMessage
    {
        /// <summary>
        /// The constructor is protected because the class is abstract; the public parameterless
        /// constructors of the concrete subclasses chain to it.
        /// </summary>
        protected UserStatusResponseMessage()
        {
        }

        protected UserStatusResponseMessage(UserStatus userStatus)
        {
            UserStatus = userStatus;
        }

        /// <summary>
        /// UserStatus is Unspecified, its first member, when it is not set.
        /// </summary>
        public UserStatus UserStatus { get; set; }
    }

    public class GetUserStatusResponseMessage : UserStatusResponseMessage
    {
        public GetUserStatusResponseMessage()
        {
        }

        public GetUserStatusResponseMessage(UserStatus userStatus)
            : base(userStatus)
        {
        }
    }

    public class AddUserResponseMessage : UserStatusResponseMessage
    {
        public AddUserResponseMessage()
        {
        }

        public AddUserResponseMessage(UserStatus userStatus, string userName, AddUserStatus addUserStatus)
            : base(userStatus)
        {
            UserName = userName;
            AddUserStatus = addUserStatus;
        }

        public string UserName { get; set; }

        public AddUserStatus AddUserStatus { get; set; }
    }

    public class GetEventQueuesResponseMessage : UserStatusResponseMessage
    {
        public GetEventQueuesResponseMessage()
        {
        }

        /// <summary>
        /// The overall EventQueueStatus sits beside the per-entry statuses in EventQueues.
        /// </summary>
        public GetEventQueuesResponseMessage(UserStatus userStatus, EventQueueStatus eventQueueStatus,
                                             List<EventQueue> eventQueues, string returnAddress)
            : base(userStatus)
        {
            EventQueueStatus = eventQueueStatus;
            EventQueues = eventQueues;
            ReturnAddress = returnAddress;
        }

        public EventQueueStatus EventQueueStatus { get; set; }

        /// <summary>
        /// When the sender passes null, XmlSerializer writes no element and the receiver sees null,
        /// not an empty list.
        /// </summary>
        public List<EventQueue> EventQueues { get; set; }

        /// <summary>
        /// The label of the request that this answers.
        /// </summary>
        public string ReturnAddress { get; set; }
    }

    /// <summary>
    /// A response that carries the caller's UserStatus and how the request went.
    /// </summary>
    public abstract class ResponseMessage : UserStatusResponseMessage
    {
        protected ResponseMessage()
        {
        }

        protected ResponseMessage(UserStatus userStatus, ResponseMessageStatus responseMessageStatus)
            : base(userStatus)
        {
            ResponseMessageStatus = responseMessageStatus;
        }

        public ResponseMessageStatus ResponseMessageStatus { get; set; }
    }

    public class GetClientsResponseMessage : ResponseMessage
    {
        public GetClientsResponseMessage()
        {
        }

        public GetClientsResponseMessage(UserStatus userStatus, ResponseMessageStatus responseMessageStatus,
                                         List<AWPIBaseConfiguration> clients)
            : base(userStatus, responseMessageStatus)
        {
            Clients = clients;
        }

        /// <summary>
        /// Entries are declared as the base type. The XmlInclude attributes on
        /// AWPIBaseConfiguration let each entry travel as its plug-in subclass, so an
        /// AWPICMessageQueueConfiguration keeps its QueuePath.
        /// </summary>
        public List<AWPIBaseConfiguration> Clients { get; set; }
    }

    public class GetListenerResponseMessage : ResponseMessage
    {
        public GetListenerResponseMessage()
        {
        }

        public GetListenerResponseMessage(UserStatus userStatus, ResponseMessageStatus responseMessageStatus,
                                          List<ClientListener> clientListeners)
            : base(userStatus, responseMessageStatus)
        {
            ClientListeners = clientListeners;
        }

        public List<ClientListener> ClientListeners { get; set; }
    }

    public class GetConfigurationResponseMessage : ResponseMessage
    {
        public GetConfigurationResponseMessage()
        {
        }

        public GetConfigurationResponseMessage(UserStatus userStatus, ResponseMessageStatus responseMessageStatus,
                                               List<AWPIBaseConfiguration> servers, List<AWPIBaseConfiguration> clients,
                                               List<User> users)
            : base(userStatus, responseMessageStatus)
        {
            Servers = servers;
            Clients = clients;
            Users = users;
        }

        /// <summary>
        /// Servers and Clients are both base-typed lists, and each entry is serialized with its own
        /// subclass's fields, such as Host and Port.
        /// </summary>
        public List<AWPIBaseConfiguration> Servers { get; set; }

        public List<AWPIBaseConfiguration> Clients { get; set; }

        /// <summary>
        /// These are full User objects, passwords and ApplicationSettings included, since
        /// XmlSerializer writes every public read-write property of User.
        /// </summary>
        public List<User> Users { get; set; }
    }

    public class TestServerSettingsResponseMessage : ResponseMessage
    {
        public TestServerSettingsResponseMessage()
        {
        }

        public TestServerSettingsResponseMessage(UserStatus userStatus, ResponseMessageStatus responseMessageStatus,
                                                 TestResultsEventArgs testResults)
            : base(userStatus, responseMessageStatus)
        {
            TestResults = testResults;
        }

        /// <summary>
        /// TestResultsEventArgs travels as XML here; its parameterless constructor and public
        /// setters on Passed and Results let the receiver rebuild it.
        /// </summary>
        public TestResultsEventArgs TestResults { get; set; }
    }

    /// <summary>
    /// This response carries only the two statuses, with no further data.
    /// </summary>
    public class UpdateListenerConfigurationResponseMessage : ResponseMessage
    {
        public UpdateListenerConfigurationResponseMessage()
        {
        }

        public UpdateListenerConfigurationResponseMessage(UserStatus userStatus, ResponseMessageStatus responseMessageStatus)
            : base(userStatus, responseMessageStatus)
        {
        }
    }

    public class UpdateAWPIObjectResponseMessage : ResponseMessage
    {
        public UpdateAWPIObjectResponseMessage()
        {
        }

        public UpdateAWPIObjectResponseMessage(UserStatus userStatus, ResponseMessageStatus responseMessageStatus)
            : base(userStatus, responseMessageStatus)
        {
        }
    }

    public class UpdateUserResponseMessage : ResponseMessage
    {
        public UpdateUserResponseMessage()
        {
        }

        public UpdateUserResponseMessage(UserStatus userStatus, ResponseMessageStatus responseMessageStatus)
            : base(userStatus, responseMessageStatus)
        {
        }
    }

    public class RemoveAWPIObjectResponseMessage : ResponseMessage
    {
        public RemoveAWPIObjectResponseMessage()
        {
        }

        public RemoveAWPIObjectResponseMessage(UserStatus userStatus, ResponseMessageStatus responseMessageStatus)
            : base(userStatus, responseMessageStatus)
        {
        }
    }
}
