/*
 * Hosts the alarm-watch service. It loads a configuration file and cleans it of duplicate plug-in
 * entries and of listeners that have no matching client. It then keeps a set of AWPI server and
 * client plug-ins running from that configuration. Start turns on the health monitor, runs the
 * first plug-in restart, watches the object directory for added or deleted files, and starts an
 * AlarmWatchAdministration that is handed this object. Most request methods first check the
 * caller's credentials against the configured users, then read or edit the shared configuration
 * object under a lock on it and save it. Listener and plug-in edits end in RestartPlugIns, which
 * stops everything, rereads the file, refills the plug-in lists and starts them again; a mutex
 * lets only one restart run at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SelvoVan.AEObjects;
using SelvoVan.AlarmWatchHealthMonitorSource;
using SelvoVan.AlarmWatchManagerAPI;
using SelvoVan.AlarmWatchServer.AlarmWatchServerConfiguration;
using SelvoVan.AlarmWatchServer.Properties;
using SelvoVan.AWPI.AWPIBase;
using SelvoVan.AWPI.AWPICommon;
using SelvoVan.AWPI.AWPIServer;
using SelvoVan.AWPIConfiguration.AWPIBaseConfiguration;
using SelvoVan.AWPIConfiguration.AWPIClientConfiguration;
using SelvoVan.AWPIConfiguration.AWPIServerConfiguration;
using SelvoVan.AWPISHttpSocket.AWPISHttpSocketConfiguration;
using SelvoVan.CommonNetworking;
using SelvoVan.XmlObjectInterfaceVersion1_3;
using AWPIClient = SelvoVan.AWPI.AWPIClient.AWPIClient;

namespace SelvoVan.AlarmWatchServer
{
    /// <summary>
    /// Holds one configuration object whose reference is replaced on every restart; locks are taken
    /// on whatever instance the field holds at that moment, so code locking before and after a
    /// reload may hold different monitors.
    /// </summary>
    public class AlarmWatchServer
    {
        /// <summary>
        /// Pause, in milliseconds, between stopping and restarting the plug-ins when the restart
        /// comes from the directory watcher; restarts requested through RestartPlugIns() use zero.
        /// </summary>
        private const int restartTimeDelayMs = 5000;
        private AlarmWatchServerConfig alarmWatchServerConfig;
        private AlarmWatchAdministration alarmWatchAdministration;
        /// <summary>
        /// Created once and reused, so the delegate added in StartServers is the same one removed
        /// in StopServers.
        /// </summary>
        private ConnectionEvent connectionEvent;
        /// <summary>
        /// Gate for RestartPlugIns: it is tried with a zero timeout, so a restart requested while
        /// another is in progress is skipped rather than queued.
        /// </summary>
        private Mutex mutexRestart = new Mutex();
        private System.Globalization.CultureInfo cultureInfo;
        private string configurationObjectDirectory = string.Empty;
        /// <summary>
        /// Live plug-in instances, filled by AWPIDiscovery.PopulateAWPIs during a restart and
        /// iterated by the start, stop, status and test methods.
        /// </summary>
        private List<AWPIServer> awpiServers = new List<AWPIServer>();
        private List<AWPIClient> awpiClients = new List<AWPIClient>();
        /// <summary>
        /// Health monitor that receives the server connection-status map from
        /// UpdateConnectionStatus; started first in Start.
        /// </summary>
        private MonitorSource monitorSource = new MonitorSource();
        private string configFilePath = string.Empty;
        /// <summary>
        /// Created in Start only, so no directory change triggers a restart before then.
        /// </summary>
        private FileSystemWatcher fileSystemWatcher;

        /// <summary>
        ///   Constructor.
        /// </summary>
        /// <param name = "configFilePath">The path to the configuration file.</param>
        /// <param name = "configurationObjectDirectory">The path to the AWPI configuration object directory.</param>
        public AlarmWatchServer(string configFilePath,
                                string configurationObjectDirectory,
                                System.Globalization.CultureInfo cultureInfo)
        {
            this.configurationObjectDirectory = configurationObjectDirectory;
            this.configFilePath = configFilePath;
            // Setup the connection event "handler" so that everybody can use the same event handler.
            connectionEvent = new ConnectionEvent(awpiServer_OnConnectionEvent);
            this.cultureInfo = cultureInfo;
            // The culture is set on the constructing thread only; threads that later run watcher
            // callbacks or requests keep their own culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture =
                                                                   cultureInfo;
            // Discovery scans the object directory before the file is opened; the same directory
            // is also passed to the configuration loader.
            AWPIDiscovery.FindAWPITypes(configurationObjectDirectory);
            LoadConfigurationFile();
            // VerifyConfigFileIntegrity may rewrite the lists and saves the file, so it runs under
            // the configuration's lock.
            lock (alarmWatchServerConfig)
            {
                VerifyConfigFileIntegrity(alarmWatchServerConfig);
            }
        }

        /// <summary>
        /// Both watcher handlers run on a thread supplied by FileSystemWatcher and block it for the
        /// restart delay plus the restart itself.
        /// </summary>
        private void fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            RestartPlugIns(restartTimeDelayMs);
        }

        private void fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            RestartPlugIns(restartTimeDelayMs);
        }

        /// <summary>
        /// Replaces the field with a freshly read object rather than updating the existing one;
        /// anything still holding the old reference keeps seeing the old data.
        /// </summary>
        private void LoadConfigurationFile()
        {
            alarmWatchServerConfig = AlarmWatchServerConfig.Open(configFilePath, configurationObjectDirectory);
        }

        /// <summary>
        ///   Removes AWPI objects that are duplicated in the configuration.
        /// </summary>
        private void VerifyConfigFileIntegrity(AlarmWatchServerConfig alarmWatchServerConfig)
        {
            System.Diagnostics.Trace.WriteLine(ResourcesAlarmWatchServerLib.VerifyingClientsMessage);
            // Missing lists become empty so that the duplicate and listener passes below, and
            // later request methods, can iterate them.
            if (alarmWatchServerConfig.AWPIClients == null)
            {
                alarmWatchServerConfig.AWPIClients = new List<AWPIClientConfiguration>();
            }
            if (alarmWatchServerConfig.AWPIServers == null)
            {
                alarmWatchServerConfig.AWPIServers = new List<AWPIServerConfiguration>();
            }

            RemoveDuplicateObjects(alarmWatchServerConfig.AWPIClients);
            System.Diagnostics.Trace.WriteLine(ResourcesAlarmWatchServerLib.VerifyingServersMessage);
            RemoveDuplicateObjects(alarmWatchServerConfig.AWPIServers);
            // Runs after deduplication; a listener survives only if some client has the same
            // UniqueId.
            VerifyListenersServers(alarmWatchServerConfig.AWPIClients, alarmWatchServerConfig.AWPIServers);
            // The cleaned configuration is written back at once, so the file on disk matches
            // memory before Start rereads it.
            SaveConfigFile();
        }

        /// <summary>
        /// Edits each server's listener list in place, dropping listeners whose UniqueId matches no
        /// client.
        /// </summary>
        private void VerifyListenersServers(List<AWPIClientConfiguration> awpiClients,
                                            List<AWPIServerConfiguration> awpiServers)
        {
            bool foundListener;
            foreach (AWPIServerConfiguration awpiServer in awpiServers)
            {
                System.Diagnostics.Trace.WriteLine(string.Format(ResourcesAlarmWatchServerLib.VerifyingListenersMessage,
                                                                  awpiServer.Name));
                // Iterates a copy because unmatched listeners are removed from the real list
                // inside the loop, which would invalidate a live enumerator.
                foreach (Listener listener in new List<Listener>(awpiServer.Listeners))
                {
                    foundListener = false;
                    // Example: a server with listeners X and Y and clients X and Z: X finds a
                    // match, Y does not and is removed.
                    foreach (AWPIClientConfiguration awpiClient in awpiClients)
                    {
                        if (listener.UniqueId == awpiClient.UniqueId)
                        {
                            foundListener = true;
                            break;
                        }
                    }
                    if (!foundListener)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            string.Format(ResourcesAlarmWatchServerLib.UnmatchedListenerRemovedMessage,
                                           awpiServer.Name));
                        awpiServer.Listeners.Remove(listener);
                    }
                }
            }
        }

        /// <summary>
        /// Locks the current instance before saving, so it can be called with or without that lock
        /// already held.
        /// </summary>
        private void SaveConfigFile()
        {
            lock (alarmWatchServerConfig)
            {
                alarmWatchServerConfig.Save();
            }
        }

        /// <summary>
        /// Edits the list in place, keeping the first occurrence of each UniqueId, and returns the
        /// map of kept IDs to objects.
        /// </summary>
        private Dictionary<Guid, T> RemoveDuplicateObjects<T>(List<T> listAWPIObjects)
            where T : IUniqueObject
        {
            Dictionary<Guid, T> objectDictionary = new Dictionary<Guid, T>();

            int listCount = listAWPIObjects.Count;
            for (int i = 0; i < listCount; i++)
            {
                if (objectDictionary.ContainsKey(listAWPIObjects[i].UniqueId))
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(
                        ResourcesAlarmWatchServerLib.DuplicateObjectRemovedMessage, listAWPIObjects[i].UniqueId));
                    // After a removal the later items shift down one slot, so i is stepped back
                    // and the count reduced to revisit index i. Example: IDs A, B, A, C: at i=2 a
                    // duplicate A is removed, the count goes from 4 to 3, and i returns to 2,
                    // which now holds C.
                    listAWPIObjects.Remove(listAWPIObjects[i--]);
                    listCount--;
                }
                else
                {
                    objectDictionary.Add(listAWPIObjects[i].UniqueId, listAWPIObjects[i]);
                }
            }
            return objectDictionary;
        }

        /// <summary>
        ///   Starts the AlarmWatchServer.
        /// </summary>
        public void Start()
        {
            // The monitor starts before any server, so status updates from the first connection
            // events have a running monitor to go to.
            monitorSource.Start();
            // First load of the plug-ins, with zero delay; it rereads the file saved by the
            // constructor.
            RestartPlugIns();
            fileSystemWatcher = new FileSystemWatcher(configurationObjectDirectory);
            // Only file creation and deletion are watched; files changed in place or renamed do
            // not trigger a restart.
            fileSystemWatcher.Created += new FileSystemEventHandler(fileSystemWatcher_Created);
            fileSystemWatcher.Deleted += new FileSystemEventHandler(fileSystemWatcher_Deleted);
            fileSystemWatcher.EnableRaisingEvents = true;
            // Administration starts last, after the plug-ins are running, and is given this
            // object.
            alarmWatchAdministration = new AlarmWatchAdministration(this, cultureInfo);
            alarmWatchAdministration.Start();
        }

        /// <summary>
        ///   Starts the servers set in the configuration.
        /// </summary>
        public void StartServers()
        {
            foreach (AWPIServer awpiServer in awpiServers)
            {
                // The handler is attached before Start, so connection changes during startup
                // already update the monitor.
                awpiServer.OnConnectionEvent += connectionEvent;
                awpiServer.Start();
            }
        }

        /// <summary>
        ///   Stops the servers set in the configuration.
        /// </summary>
        public void StopServers()
        {
            foreach (AWPIServer awpiServer in awpiServers)
            {
                awpiServer.Stop();
                // Detached only after Stop, so events raised while stopping still reach the status
                // update.
                awpiServer.OnConnectionEvent -= connectionEvent;
            }
        }

        /// <summary>
        ///   Event handler.
        /// </summary>
        private void awpiServer_OnConnectionEvent(ConnectionEventArgs e)
        {
            // Every connection change from any server rebuilds the whole status map rather than
            // applying only the changed entry.
            UpdateConnectionStatus();
        }

        /// <summary>
        ///   Starts the clients set in the configuration.
        /// </summary>
        public void StartClients()
        {
            foreach (AWPIClient awpiClient in awpiClients)
            {
                awpiClient.Start();
            }
        }

        /// <summary>
        ///   Stops the clients set in the configuration.
        /// </summary>
        public void StopClients()
        {
            foreach (AWPIClient awpiClient in awpiClients)
            {
                awpiClient.Stop();
            }
        }

        public void RestartPlugIns()
        {
            RestartPlugIns(0);
        }

        public void RestartPlugIns(int restartTimeDelay)
        {
            // Zero-timeout try: if another thread owns the mutex, the call returns at once and
            // this restart is dropped, including during the watcher's five-second sleep.
            if (mutexRestart.WaitOne(0, true))
            {
                try
                {
                    // All servers and clients are stopped before the file is reread, so none run
                    // against a configuration that is being replaced.
                    StopServers();
                    StopClients();
                    Thread.Sleep(restartTimeDelay);
                    // Loaded under the old configuration's lock: a request holding it saves before the
                    // file is read, and one waiting for it then works on the new configuration.
                    lock (alarmWatchServerConfig)
                    {
                        LoadConfigurationFile();
                        // This inner lock is on the newly loaded instance, since the field was
                        // just reassigned; threads that now lock the field wait here until
                        // population and saving finish.
                        lock (alarmWatchServerConfig)
                        {
                            // Fills the two plug-in lists from the new configuration, which is
                            // then saved.
                            AWPIDiscovery.PopulateAWPIs(alarmWatchServerConfig, awpiClients, awpiServers);
                            SaveConfigFile();
                        }
                    }
                    // Servers start before clients, in the same order they were stopped.
                    StartServers();
                    StartClients();
                }
                finally
                {
                    // Released in finally, so an exception while stopping, loading or starting
                    // cannot block later restarts for good.
                    mutexRestart.ReleaseMutex();
                }
            }
        }

        private void InitializeSocketForConfiguration()
        {
            System.Diagnostics.Trace.WriteLine("Initializing socket for configuration");
            System.Diagnostics.Trace.WriteLine("This is broken, remember?");
        }

        /// <summary>
        /// The lock covers only reading the reference; callers use the returned object without
        /// holding it.
        /// </summary>
        public AlarmWatchServerConfig AlarmWatchServerConfig
        {
            get
            {
                lock (alarmWatchServerConfig)
                {
                    return alarmWatchServerConfig;
                }
            }
        }

        /// <summary>
        /// The result comes from the first user whose name matches case-insensitively: a wrong
        /// password gives PasswordInvalid, otherwise the permission check picks UserValidated or
        /// InvalidAccessPermissionLevel; no match gives UserNotFound.
        /// </summary>
        public UserStatus ValidateUser(UserCredentials userCredentials, AlarmWatchPermission requiredPermission, bool allowSingleSystemMultiLogon)
        {
            // Credentials flagged to be ignored pass without any user lookup or permission check.
            if (userCredentials.IgnoreCredentials)
            {
                return UserStatus.UserValidated;
            }
            UserStatus userStatus = UserStatus.Unspecified;
            lock (alarmWatchServerConfig)
            {
                // With no users configured, any caller is reported as allowed to create the first
                // super user; AddUser relies on this status.
                if (alarmWatchServerConfig.Users == null || alarmWatchServerConfig.Users.Count <= 0)
                {
                    userStatus = UserStatus.UserValidatedCreateInitialSuperUser;
                }
                else
                {
                    foreach (IUser user in alarmWatchServerConfig.Users)
                    {
                        // Example: stored user alice and credentials ALICE with the right password
                        // but without the required permission yield InvalidAccessPermissionLevel.
                        if (string.Compare(user.UserName, userCredentials.UserName, true) == 0)
                        {
                            // Passwords are compared exactly, unlike the name.
                            if (user.Password != userCredentials.Password)
                            {
                                userStatus = UserStatus.PasswordInvalid;
                                break;
                            }

                            if (!user.HasAlarmWatchPermission(requiredPermission))
                            {
                                userStatus = UserStatus.InvalidAccessPermissionLevel;
                            }
                            else
                            {
                                userStatus = UserStatus.UserValidated;
                            }
                            break;
                        }
                    }
                    if (userStatus == UserStatus.Unspecified)
                    {
                        userStatus = UserStatus.UserNotFound;
                    }
                }
            }
            return userStatus;
        }

        internal AddUserResponseMessage AddUser(AddUserRequestMessage addUserRequestMessage)
        {
            UserStatus userStatus = ValidateUser(addUserRequestMessage.UserCredentials,
                                                 addUserRequestMessage.RequiredPermission, false);
            AddUserStatus addUserStatus = AddUserStatus.UserNotAdded;
            // Rejected: any failed validation, or the empty-user-list case when the permissions
            // asked for the new user do not include the required permission, so the first account
            // cannot be created below that level.
            if (userStatus == UserStatus.UserNotFound ||
                userStatus == UserStatus.PasswordInvalid ||
                userStatus == UserStatus.RequiredUsernameNotGiven ||
                userStatus == UserStatus.InvalidAccessPermissionLevel ||
                userStatus == UserStatus.Unspecified
                ||
                (userStatus == UserStatus.UserValidatedCreateInitialSuperUser &&
                 !User.HasAlarmWatchPermission(addUserRequestMessage.AlarmWatchPermissions,
                                               addUserRequestMessage.RequiredPermission)))
            {
                addUserStatus = AddUserStatus.UnauthorizedUserPermissionsRequested;
            }
            else if (userStatus == UserStatus.UserValidated ||
                     (userStatus == UserStatus.UserValidatedCreateInitialSuperUser &&
                      User.HasAlarmWatchPermission(addUserRequestMessage.AlarmWatchPermissions,
                                                   addUserRequestMessage.RequiredPermission)))
            {
                // Reached for a validated caller, or for a first account asking for enough
                // permissions; the existence check and the insertion share one lock, so other
                // locked edits of this instance cannot slip in between them.
                lock (alarmWatchServerConfig)
                {
                    // An absent user list is created here so the first account can be added.
                    if (alarmWatchServerConfig.Users == null)
                    {
                        alarmWatchServerConfig.Users = new List<User>();
                    }
                    foreach (User user in alarmWatchServerConfig.Users)
                    {
                        // Names are compared case-insensitively, so an existing Bob blocks adding
                        // bob.
                        if (string.Compare(user.UserName, addUserRequestMessage.NewUserCredentials.UserName, true) ==
                            0)
                        {
                            addUserStatus = AddUserStatus.UserExists;
                            break;
                        }
                    }
                    if (addUserStatus == AddUserStatus.UserNotAdded)
                    {
                        User newUser = new User(addUserRequestMessage.NewUserCredentials.UserName,
                                                addUserRequestMessage.NewUserCredentials.Password,
                                                addUserRequestMessage.AlarmWatchPermissions);
                        alarmWatchServerConfig.Users.Add(newUser);
                        // Saved immediately; no plug-in restart follows a user addition.
                        alarmWatchServerConfig.Save();
                        addUserStatus = AddUserStatus.UserAdded;
                    }
                }
            }
            else
            {
                // Only a status that appears in neither list above ends here.
                addUserStatus = AddUserStatus.UnspecifiedError;
            }
            // The response echoes the requested new user name whatever the outcome.
            return new AddUserResponseMessage(userStatus, addUserRequestMessage.NewUserCredentials.UserName,
                                              addUserStatus);
        }

        internal GetClientsResponseMessage GetClients(GetClientsRequestMessage getClientsRequestMessage)
        {
            UserStatus userStatus = ValidateUser(getClientsRequestMessage.UserCredentials,
                                                 getClientsRequestMessage.RequiredPermission, false);
            List<AWPIBaseConfiguration> clientConfigurations = null;
            // Unvalidated callers get a null list while the response still says Success, so the
            // caller must read the user status to tell failure apart.
            if (userStatus == UserStatus.UserValidated)
            {
                lock (alarmWatchServerConfig)
                {
                    clientConfigurations = alarmWatchServerConfig.GetClientConfigurations();
                }
            }
            return new GetClientsResponseMessage(userStatus, ResponseMessageStatus.Success, clientConfigurations);
        }

        internal GetListenerResponseMessage GetListeners(GetListenerRequestMessage getListenerRequestMessage)
        {
            UserStatus userStatus = ValidateUser(getListenerRequestMessage.UserCredentials,
                                                 getListenerRequestMessage.RequiredPermission, false);
            List<ClientListener> clientListenerConfiguration = null;
            if (userStatus == UserStatus.UserValidated)
            {
                User user;
                lock (alarmWatchServerConfig)
                {
                    // The listeners returned are the requesting user's own, looked up by the name
                    // in the credentials.
                    user = alarmWatchServerConfig.GetUser(getListenerRequestMessage.UserCredentials.UserName);
                    clientListenerConfiguration = user.GetListeners();
                }
            }
            return new GetListenerResponseMessage(userStatus, ResponseMessageStatus.Success,
                                                  clientListenerConfiguration);
        }

        internal UpdateListenerConfigurationResponseMessage UpdateListenerConfiguration(
            UpdateListenerConfigurationRequestMessage requestMessage)
        {
            UserStatus userStatus = ValidateUser(requestMessage.UserCredentials, requestMessage.RequiredPermission, false);
            if (userStatus == UserStatus.UserValidated)
            {
                lock (alarmWatchServerConfig)
                {
                    // The edit applies to the requesting user's own entry, found by the credential
                    // name.
                    User user = alarmWatchServerConfig.GetUser(requestMessage.UserCredentials.UserName);
                    user.UpdateListenerConfiguration(requestMessage.ClientListeners);
                }
                // Saved before restarting because RestartPlugIns rereads the file, which would
                // otherwise discard the in-memory edit.
                SaveConfigFile();
                // Runs with zero delay; if a restart is already in progress, this one is skipped.
                RestartPlugIns();
            }
            return new UpdateListenerConfigurationResponseMessage(userStatus, ResponseMessageStatus.Success);
        }

        /// <summary>
        /// Same user lookup as ValidateUser but without the ignore flag or the permission check, so
        /// it only reports whether the name and password match.
        /// </summary>
        internal GetUserStatusResponseMessage ReplyToGetUserStatus(
            GetUserStatusRequestMessage getUserStatusRequestMessage)
        {
            UserStatus userStatus = UserStatus.Unspecified;
            lock (alarmWatchServerConfig)
            {
                if (alarmWatchServerConfig.Users == null || alarmWatchServerConfig.Users.Count <= 0)
                {
                    userStatus = UserStatus.UserValidatedCreateInitialSuperUser;
                }
                else
                {
                    foreach (User user in alarmWatchServerConfig.Users)
                    {
                        if (string.Compare(user.UserName, getUserStatusRequestMessage.UserCredentials.UserName, true) ==
                            0)
                        {
                            if (user.Password != getUserStatusRequestMessage.UserCredentials.Password)
                            {
                                userStatus = UserStatus.PasswordInvalid;
                                break;
                            }
                            userStatus = UserStatus.UserValidated;
                            break;
                        }
                    }
                    if (userStatus == UserStatus.Unspecified)
                    {
                        userStatus = UserStatus.UserNotFound;
                    }
                }
            }
            return new GetUserStatusResponseMessage(userStatus);
        }

        internal GetEventQueuesResponseMessage RequestEventQueues(string label,
                                                                  GetEventQueuesRequestMessage
                                                                      getEventQueuesRequestMessage)
        {
            UserStatus userStatus = ValidateUser(getEventQueuesRequestMessage.UserCredentials,
                                                 getEventQueuesRequestMessage.RequiredPermission, false);
            // Starts as not found, and stays so with eventQueues null when no client offers a
            // message queue.
            EventQueueStatus status = EventQueueStatus.QueueNotFoundOrOpened;
            List<EventQueue> eventQueues = null;
            if (userStatus != UserStatus.UserValidated)
            {
                return new GetEventQueuesResponseMessage(userStatus, EventQueueStatus.QueueNotFoundOrOpened,
                                                         null, string.Empty);
            }
            // Only the first client that provides a message queue is used; the loop stops there.
            foreach (AWPIClient awpiClient in awpiClients)
            {
                if (awpiClient is SelvoVan.AWPI.AWPIClient.IMessageQueueProvider)
                {
                    string messageQueue = ((SelvoVan.AWPI.AWPIClient.IMessageQueueProvider) awpiClient).MessageQueue;
                    status = EventQueueStatus.QueueLocated;
                    eventQueues = new List<EventQueue>();
                    // The queue entry carries an empty name and the client's message queue string.
                    EventQueue eventQueue = new EventQueue(string.Empty, messageQueue, EventQueueStatus.QueueLocated,
                                                           userStatus);
                    eventQueues.Add(eventQueue);
                    break;
                }
            }
            return new GetEventQueuesResponseMessage(userStatus, status, eventQueues, string.Empty);
        }

        private EventQueueStatus ValidateUserSection(User user)
        {
            if (user == null)
            {
                return EventQueueStatus.InvalidUser;
            }
            if (user.ApplicationSettings == null)
            {
                return EventQueueStatus.InvalidApplicationSettings;
            }
            if (user.ApplicationSettings.AlarmWatchStation == null)
            {
                return EventQueueStatus.NoStationName;
            }
            if (user.ApplicationSettings.AlarmWatchStation.ClientListeners == null)
            {
                return EventQueueStatus.NoClientListeners;
            }
            if (user.ApplicationSettings.AlarmWatchStation.ClientListeners.Count <= 0)
            {
                return EventQueueStatus.EmptyClientListeners;
            }
            return EventQueueStatus.QueueLocated;
        }

        internal GetConfigurationResponseMessage GetConfiguration(GetConfigurationRequestMessage requestMessage)
        {
            UserStatus userStatus = ValidateUser(requestMessage.UserCredentials, requestMessage.RequiredPermission,
                                                 false);
            List<AWPIBaseConfiguration> servers = null;
            List<AWPIBaseConfiguration> clients = null;
            List<User> users = null;
            if (userStatus == UserStatus.UserValidated)
            {
                // New lists are filled under the lock, so the response holds its own lists,
                // unaffected by later additions or removals in the configuration.
                servers = new List<AWPIBaseConfiguration>();
                clients = new List<AWPIBaseConfiguration>();
                users = new List<User>();
                lock (alarmWatchServerConfig)
                {
                    foreach (AWPIBaseConfiguration awpiServer in alarmWatchServerConfig.AWPIServers)
                    {
                        servers.Add(awpiServer);
                    }
                    foreach (AWPIBaseConfiguration awpiClient in alarmWatchServerConfig.AWPIClients)
                    {
                        clients.Add(awpiClient);
                    }
                    foreach (User user in alarmWatchServerConfig.Users)
                    {
                        users.Add(user);
                    }
                }
            }
            return new GetConfigurationResponseMessage(userStatus, ResponseMessageStatus.Success, servers, clients,
                                                       users);
        }

        internal UpdateAWPIObjectResponseMessage UpdateAWPIObject(UpdateAWPIObjectRequestMessage requestMessage)
        {
            UserStatus userStatus = ValidateUser(requestMessage.UserCredentials, requestMessage.RequiredPermission,
                                                 false);
            if (userStatus == UserStatus.UserValidated)
            {
                lock (alarmWatchServerConfig)
                {
                    // Replace by UniqueId: any existing entry with that ID is removed, then the
                    // new object goes into the server or client list by its runtime type; an
                    // object of neither type is only removed.
                    alarmWatchServerConfig.Remove(requestMessage.AWPIBaseConfiguration.UniqueId);
                    if (requestMessage.AWPIBaseConfiguration is AWPIServerConfiguration)
                    {
                        alarmWatchServerConfig.AWPIServers.Add((AWPIServerConfiguration)requestMessage.AWPIBaseConfiguration);
                    }
                    else if (requestMessage.AWPIBaseConfiguration is AWPIClientConfiguration)
                    {
                        alarmWatchServerConfig.AWPIClients.Add((AWPIClientConfiguration)requestMessage.AWPIBaseConfiguration);
                    }
                    alarmWatchServerConfig.Save();
                    // The restart runs while this thread still holds the lock; RestartPlugIns
                    // locks the same instance again, which a Monitor allows for its owning thread,
                    // and other requests wait until it finishes.
                    RestartPlugIns();
                }
            }
            return new UpdateAWPIObjectResponseMessage(userStatus, ResponseMessageStatus.Success);
        }

        internal UpdateUserResponseMessage UpdateUser(UpdateUserRequestMessage requestMessage)
        {
            UserStatus userStatus = ValidateUser(requestMessage.UserCredentials, requestMessage.RequiredPermission,
                                                 false);
            if (userStatus == UserStatus.UserValidated)
            {
                lock (alarmWatchServerConfig)
                {
                    // Same replace-by-ID pattern for users; no restart follows here.
                    alarmWatchServerConfig.Remove(requestMessage.User.UniqueId);
                    alarmWatchServerConfig.Users.Add(requestMessage.User);
                    alarmWatchServerConfig.Save();
                }
            }
            return new UpdateUserResponseMessage(userStatus, ResponseMessageStatus.Success);
        }

        internal RemoveAWPIObjectResponseMessage RemoveAWPIObject(RemoveAWPIObjectRequestMessage requestMessage)
        {
            UserStatus userStatus = ValidateUser(requestMessage.UserCredentials, requestMessage.RequiredPermission,
                                                 false);
            if (userStatus == UserStatus.UserValidated)
            {
                lock (alarmWatchServerConfig)
                {
                    // The lock is released before saving and restarting; SaveConfigFile takes its
                    // own lock, and the restart rereads the saved file.
                    alarmWatchServerConfig.Remove(requestMessage.UniqueId);
                }
                SaveConfigFile();
                RestartPlugIns();
            }
            return new RemoveAWPIObjectResponseMessage(userStatus, ResponseMessageStatus.Success);
        }

        internal void UpdateConnectionStatus()
        {
            // Keyed by configuration Name; Dictionary.Add throws if two servers share a name.
            Dictionary<string, ConnectionStatus> connectionStatus = new Dictionary<string, ConnectionStatus>();
            foreach (AWPIServer awpiServer in awpiServers)
            {
                connectionStatus.Add(awpiServer.Configuration.Name, awpiServer.ConnectionStatus);
            }
            // The monitor is given the full map covering every current server.
            monitorSource.SetConnectionStatus(connectionStatus);
        }

        internal IMessage RegisterAWPIUpdatesClient(GetAWPIUpdatesRequestMessage requestMessage)
        {
            ValidateUser(requestMessage.UserCredentials, requestMessage.RequiredPermission, false);
            return null;
        }

        internal IMessage TestServerSettings(TestServerSettingsRequestMessage requestMessage)
        {
            UserStatus userStatus = ValidateUser(requestMessage.UserCredentials, requestMessage.RequiredPermission,
                                                 false);

            TestResultsEventArgs testResults = null;
            if (userStatus != UserStatus.UserValidated)
            {
                return new TestServerSettingsResponseMessage(userStatus, ResponseMessageStatus.Success, testResults);
            }
            lock (alarmWatchServerConfig)
            {
                // All running servers are checked; if several match the ID, the last testable
                // one's results are kept.
                foreach (AWPIServer awpiServer in awpiServers)
                {
                    if (awpiServer.Configuration.UniqueId == requestMessage.TestSettings.UniqueId &&
                        awpiServer is ITestableAWPIObject)
                    {
                        testResults = ((ITestableAWPIObject) awpiServer).DoTest(requestMessage.TestSettings);
                    }
                }
            }
            // Fallback when no running server produced results: an HTTP-socket configuration is
            // tested on a temporary server built from it, leaving the running servers as they are.
            if (testResults == null && requestMessage.TestSettings.AwpiConfiguration != null &&
                requestMessage.TestSettings.AwpiConfiguration is AWPISHttpSocketConfiguration)
            {
                SelvoVan.AWPISHttpSocket.AWPISHttpSocket.AWPISHttpSocketObjectFactory factory = new SelvoVan.AWPISHttpSocket.AWPISHttpSocket.AWPISHttpSocketObjectFactory();
                AWPIServer temporaryServer =
                    (AWPIServer) factory.CreateObject(requestMessage.TestSettings.AwpiConfiguration);
                if (temporaryServer != null && temporaryServer is ITestableAWPIObject)
                {
                    testResults = ((ITestableAWPIObject) temporaryServer).DoTest(requestMessage.TestSettings);
                }
            }
            // testResults can still be null here when neither path applied.
            return new TestServerSettingsResponseMessage(userStatus, ResponseMessageStatus.Success, testResults);
        }
    }
}
