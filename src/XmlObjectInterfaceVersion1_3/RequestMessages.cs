/*
 * Request messages for version 1.3 of the XML object interface. XmlSerializer writes each class
 * under its own name as the root element, and the receiving queue uses that name to pick the class
 * back, so renaming a class changes the wire format. RequestMessage subclasses require
 * Administrator by default, and StationRequestMessage lowers that to Station. PingMessage and
 * GetUserStatusRequestMessage carry no required permission.
 */
using System;
using System.Collections.Generic;
using SelvoVan.AlarmWatchManagerAPI;
using SelvoVan.AWPI.AWPICommon;
using SelvoVan.AWPIConfiguration.AWPIBaseConfiguration;
using SelvoVan.CommonNetworking;

namespace SelvoVan.XmlObjectInterfaceVersion1_3
{
    /// <summary>
    /// A request checked against the caller's credentials; RequiredPermission is fixed by the
    /// class and never read from the XML.
    /// </summary>
    public abstract class RequestMessage : IMessage
    {
        public UserCredentials UserCredentials { get; set; }

        public virtual AlarmWatchPermission RequiredPermission
        {
            get
            {
                return AlarmWatchPermission.Administrator;
            }
        }
    }

    public abstract class StationRequestMessage : RequestMessage
    {
        public override AlarmWatchPermission RequiredPermission
        {
            get
            {
                return AlarmWatchPermission.Station;
            }
        }
    }

    public class PingMessage : IMessage
    {
    }

    public class GetUserStatusRequestMessage : IMessage
    {
        public UserCredentials UserCredentials { get; set; }
    }

    /// <summary>
    /// This inherits the Administrator requirement; NewUserCredentials and AlarmWatchPermissions
    /// describe the account to create.
    /// </summary>
    public class AddUserRequestMessage : RequestMessage
    {
        public UserCredentials NewUserCredentials { get; set; }

        public AlarmWatchPermission AlarmWatchPermissions { get; set; }
    }

    public class GetListenerRequestMessage : StationRequestMessage
    {
    }

    public class GetEventQueuesRequestMessage : StationRequestMessage
    {
    }

    public class GetClientsRequestMessage : StationRequestMessage
    {
    }

    public class UpdateListenerConfigurationRequestMessage : StationRequestMessage
    {
        public List<ClientListener> ClientListeners { get; set; }
    }

    public class GetConfigurationRequestMessage : RequestMessage
    {
    }

    public class UpdateAWPIObjectRequestMessage : RequestMessage
    {
        /// <summary>
        /// The property is declared as the base type; the XmlInclude list on AWPIBaseConfiguration
        /// lets the XML carry any listed plug-in subclass here.
        /// </summary>
        public AWPIBaseConfiguration AWPIBaseConfiguration { get; set; }
    }

    public class UpdateUserRequestMessage : RequestMessage
    {
        public User User { get; set; }
    }

    public class RemoveAWPIObjectRequestMessage : RequestMessage
    {
        /// <summary>
        /// This is the id that IUniqueObject gives every AWPI configuration.
        /// </summary>
        public Guid UniqueId { get; set; }
    }

    public class GetAWPIUpdatesRequestMessage : RequestMessage
    {
    }

    public class TestServerSettingsRequestMessage : RequestMessage
    {
        /// <summary>
        /// TestSettings.AwpiConfiguration may carry settings to try. The HTTP socket plug-in falls
        /// back to its own configuration when they are not its type.
        /// </summary>
        public TestSettings TestSettings { get; set; }
    }
}
