/*
 * Drives a message-queue server end to end: each test edits an in-memory configuration, saves it
 * to a temporary file, builds the server from that file, and then talks to it through the local
 * request and reply queues chosen by the instance's queue index. Send labels each request with a
 * fresh GUID and Reply waits for the reply carrying that label, so Request pairs the two into one
 * blocking call. Connection progress is observed by collecting trace output in TraceLines and
 * polling it for status lines. A small loopback HttpServer gives the HTTP socket configurations
 * something to connect to, and stopping it produces the disconnected case. xUnit makes a new
 * instance for each test, so every test gets its own queue index, directory, listener and HTTP
 * server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using SelvoVan.AlarmWatchManagerAPI;
using SelvoVan.AlarmWatchServer.AlarmWatchServerConfiguration;
using SelvoVan.AWPI.AWPICommon;
using SelvoVan.AWPICMessageQueue.AWPICMessageQueueConfiguration;
using SelvoVan.AWPIConfiguration.AWPIServerConfiguration;
using SelvoVan.AWPISHttpSocket.AWPISHttpSocketConfiguration;
using SelvoVan.CommonNetworking;
using SelvoVan.MessageQueueProjects.MSMQCommon;
using SelvoVan.XmlObjectInterfaceVersion1_3;
using Xunit;

namespace SelvoVan.AlarmWatchServer.Tests
{
    /// <summary>
    /// Each job through a server made as the start makes it, with its own AdministrativeQueueIndex.
    /// </summary>
    public class AlarmWatchServerTests : IDisposable
    {
        /// <summary>
        /// Random start between 1000 and 999999; each instance then takes the next value through
        /// Interlocked.Increment, so instances created on different threads never share an index.
        /// </summary>
        private static int nextQueueIndex = new Random().Next(1000, 1000000);
        private readonly int queueIndex = Interlocked.Increment(ref nextQueueIndex);
        /// <summary>
        /// A new GUID-named folder per instance holds the configuration file that NewServer writes
        /// and SavedConfig rereads.
        /// </summary>
        private readonly string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly TraceLines trace = new TraceLines();
        private readonly HttpServer http = new HttpServer();
        /// <summary>
        /// Both users have the password "secret", the same one the AddUser helper gives new users,
        /// so CredentialsOf and UserStatusOf match accounts created either way.
        /// </summary>
        private readonly User ann = new User("Ann", "secret", AlarmWatchPermission.Administrator);
        private readonly User sam = new User("Sam", "secret", AlarmWatchPermission.Station);
        private readonly AlarmWatchServerConfig config;
        private readonly AWPISHttpSocketConfiguration web;
        private readonly AWPICMessageQueueConfiguration events;

        public AlarmWatchServerTests()
        {
            // Trace.Listeners is process-wide, so this listener also sees other tests' output; the
            // status lines it waits for carry server names suffixed with queueIndex to keep them
            // apart.
            Trace.Listeners.Add(trace);
            // Edits made through this object reach the server only when NewServer saves them
            // before building it.
            config = AlarmWatchServerConfig.Open(Path.Combine(directory, "alarmwatch.xml"), directory);
            // The index picks the request queue used by Send and the reply queue read by Reply.
            config.AdministrativeQueueIndex = queueIndex;
            config.Users.AddRange(new[] { ann, sam });
            // Points at this instance's own loopback HTTP server, so the plug-in can reach a
            // listening port.
            web = HttpSocket("Web", http.Port);
            // ".\private$\" names a private queue on the local machine; the index suffix keeps
            // each test's event queue separate.
            events = new AWPICMessageQueueConfiguration { UniqueId = Guid.NewGuid(), QueuePath = @".\private$\AlarmWatchEvents" + queueIndex };
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(trace);
            // Closing the listener makes the answering thread's accept call throw, which ends that
            // thread.
            http.Stop();
        }

        [Fact]
        public void StartRemovesDuplicatesAndUnmatchedListenersThenRunsThePlugIns()
        {
            // A listener with a fresh UniqueId corresponds to nothing, so the assertion below
            // expects Start to drop it.
            web.Listeners.Add(new Listener { UniqueId = Guid.NewGuid() });
            // The same objects added twice make duplicate UniqueIds; the saved file must keep one
            // server and one client.
            config.AWPIServers.AddRange(new AWPIServerConfiguration[] { web, web });
            config.AWPIClients.AddRange(new[] { events, events });
            NewServer().Start();
            // SavedConfig reads the file again, so this proves Start wrote the pruned
            // configuration back rather than only pruning it in memory.
            Assert.Empty(Assert.Single(SavedConfig().AWPIServers).Listeners);
            Assert.Single(SavedConfig().AWPIClients);
            Assert.True(System.Messaging.MessageQueue.Exists(events.QueuePath));
            Assert.True(trace.WaitFor(Status(web, ConnectionStatus.Connected)));
            // Clearing first means the next wait can only succeed on trace text written after the
            // HTTP server stops.
            trace.Clear();
            http.Stop();
            Assert.True(trace.WaitFor(Status(web, ConnectionStatus.Disconnected)));
        }

        [Fact]
        public void GetUserStatusTellsTheCallersState()
        {
            config.Users.Clear();
            NewServer().Start();
            // With no users configured, any caller is told it may create the first super user.
            Assert.Equal(UserStatus.UserValidatedCreateInitialSuperUser, UserStatusOf("Ann", "secret"));
            AddUser(new UserCredentials(), "Ann", AlarmWatchPermission.Administrator);
            // Lower-case "ann" is accepted, so user-name lookup ignores case.
            Assert.Equal(UserStatus.UserValidated, UserStatusOf("ann", "secret"));
            Assert.Equal(UserStatus.PasswordInvalid, UserStatusOf("Ann", "wrong"));
            Assert.Equal(UserStatus.UserNotFound, UserStatusOf("Tom", "secret"));
        }

        [Fact]
        public void AddUserTakesAnAdministratorFirstThenOnlyAdministratorsAddUsers()
        {
            config.Users.Clear();
            NewServer().Start();
            // Empty credentials succeed only for an administrator while no user exists; a station
            // account is refused at that point.
            Assert.Equal(AddUserStatus.UnauthorizedUserPermissionsRequested, AddUser(new UserCredentials(), "Sam", AlarmWatchPermission.Station));
            Assert.Equal(AddUserStatus.UserAdded, AddUser(new UserCredentials(), "Ann", AlarmWatchPermission.Administrator));
            // "ANN" counts as the existing "Ann", so the duplicate check ignores case as well.
            Assert.Equal(AddUserStatus.UserExists, AddUser(CredentialsOf(ann), "ANN", AlarmWatchPermission.Station));
            Assert.Equal(AddUserStatus.UserAdded, AddUser(CredentialsOf(ann), "Sam", AlarmWatchPermission.Station));
            Assert.Equal(AddUserStatus.UnauthorizedUserPermissionsRequested, AddUser(CredentialsOf(sam), "Tom", AlarmWatchPermission.Station));
            // Only the two successful adds are saved, in the order they were made.
            Assert.Equal(new[] { "Ann", "Sam" }, SavedConfig().Users.ConvertAll(user => user.UserName));
        }

        [Fact]
        public void ValidateUserTellsEachOutcome()
        {
            // ValidateUser is called directly here; the server is never started.
            AlarmWatchServer server = NewServer();
            Assert.Equal(UserStatus.UserNotFound, server.ValidateUser(new UserCredentials { UserName = "Tom" }, AlarmWatchPermission.Station, false));
            // Credentials with no password for an existing user give PasswordInvalid rather than
            // UserNotFound.
            Assert.Equal(UserStatus.PasswordInvalid, server.ValidateUser(new UserCredentials { UserName = "Ann" }, AlarmWatchPermission.Station, false));
            // Sam has only Station permission, so asking for Administrator fails even though the
            // password is right.
            Assert.Equal(UserStatus.InvalidAccessPermissionLevel, server.ValidateUser(CredentialsOf(sam), AlarmWatchPermission.Administrator, false));
            Assert.Equal(UserStatus.UserValidated, server.ValidateUser(new UserCredentials { UserName = "SAM", Password = "secret" }, AlarmWatchPermission.Station, false));
            config.Users.Clear();
            server = NewServer();
            Assert.Equal(UserStatus.UserValidatedCreateInitialSuperUser, server.ValidateUser(CredentialsOf(ann), AlarmWatchPermission.Station, false));
            // IgnoreCredentials passes even for the Administrator level with no user name at all.
            Assert.Equal(UserStatus.UserValidated, server.ValidateUser(new UserCredentials { IgnoreCredentials = true }, AlarmWatchPermission.Administrator, false));
        }

        [Fact]
        public void RequestsWithWrongCredentialsGetNoData()
        {
            config.AWPIServers.Add(web);
            NewServer().Start();
            GetConfigurationResponseMessage configuration = Request<GetConfigurationResponseMessage>(new GetConfigurationRequestMessage { UserCredentials = CredentialsOf(sam) });
            Assert.Equal(UserStatus.InvalidAccessPermissionLevel, configuration.UserStatus);
            // Users may come back null from deserialization, so null is treated as an empty list.
            Assert.Empty(configuration.Users ?? new List<User>());
            RemoveAWPIObjectRequestMessage remove = new RemoveAWPIObjectRequestMessage { UserCredentials = new UserCredentials { UserName = "Ann" }, UniqueId = web.UniqueId };
            Assert.Equal(UserStatus.PasswordInvalid, Request<RemoveAWPIObjectResponseMessage>(remove).UserStatus);
            // The refused remove left the saved server in place.
            Assert.Single(SavedConfig().AWPIServers);
        }

        [Fact]
        public void UpdateListenerConfigurationKeepsTheStationsListenersForGetListener()
        {
            NewServer().Start();
            List<ClientListener> clientListeners = new List<ClientListener> { new ClientListener { UniqueId = events.UniqueId } };
            UpdateListenerConfigurationRequestMessage update = new UpdateListenerConfigurationRequestMessage { UserCredentials = CredentialsOf(sam), ClientListeners = clientListeners };
            Assert.Equal(UserStatus.UserValidated, Request<UpdateListenerConfigurationResponseMessage>(update).UserStatus);
            GetListenerResponseMessage listeners = Request<GetListenerResponseMessage>(new GetListenerRequestMessage { UserCredentials = CredentialsOf(sam) });
            Assert.Equal(events.UniqueId, Assert.Single(listeners.ClientListeners).UniqueId);
            // The listeners are stored on Sam's user record and are found again by a lower-case
            // lookup.
            Assert.Equal(events.UniqueId, Assert.Single(SavedConfig().GetUser("sam").GetListeners()).UniqueId);
        }

        [Fact]
        public void GetClientsAnswersTheConfiguredClients()
        {
            config.AWPIClients.Add(events);
            NewServer().Start();
            GetClientsResponseMessage clients = Request<GetClientsResponseMessage>(new GetClientsRequestMessage { UserCredentials = CredentialsOf(sam) });
            Assert.Equal(events.QueuePath, Assert.IsType<AWPICMessageQueueConfiguration>(Assert.Single(clients.Clients)).QueuePath);
        }

        [Fact]
        public void GetConfigurationAnswersTheServersClientsAndUsers()
        {
            config.AWPIServers.Add(web);
            config.AWPIClients.Add(events);
            NewServer().Start();
            GetConfigurationResponseMessage configuration = Request<GetConfigurationResponseMessage>(new GetConfigurationRequestMessage { UserCredentials = CredentialsOf(ann) });
            Assert.Equal(web.Port, Assert.IsType<AWPISHttpSocketConfiguration>(Assert.Single(configuration.Servers)).Port);
            Assert.IsType<AWPICMessageQueueConfiguration>(Assert.Single(configuration.Clients));
            // Ann is added before Sam in the constructor, so Sam is the second user.
            Assert.Equal(sam.UniqueId, configuration.Users[1].UniqueId);
        }

        [Fact]
        public void UpdateAWPIObjectReplacesTheServerAndRestartsThePlugIns()
        {
            config.AWPIServers.Add(web);
            NewServer().Start();
            // The same object keeps its UniqueId, so the update replaces the configured server;
            // Status reads the new name, so the wait below looks for the renamed server.
            web.Name = "New" + queueIndex;
            UpdateAWPIObjectRequestMessage update = new UpdateAWPIObjectRequestMessage { UserCredentials = CredentialsOf(ann), AWPIBaseConfiguration = web };
            Assert.Equal(UserStatus.UserValidated, Request<UpdateAWPIObjectResponseMessage>(update).UserStatus);
            Assert.Equal(web.Name, Assert.Single(SavedConfig().AWPIServers).Name);
            Assert.True(trace.WaitFor(Status(web, ConnectionStatus.Connected)));
        }

        [Fact]
        public void UpdateUserReplacesTheUser()
        {
            NewServer().Start();
            sam.Password = "changed";
            Assert.Equal(UserStatus.UserValidated, Request<UpdateUserResponseMessage>(new UpdateUserRequestMessage { UserCredentials = CredentialsOf(ann), User = sam }).UserStatus);
            Assert.Equal(UserStatus.UserValidated, UserStatusOf("Sam", "changed"));
            // Updating replaced Sam in place instead of adding a third user.
            Assert.Equal(2, SavedConfig().Users.Count);
        }

        [Fact]
        public void RemoveAWPIObjectRemovesTheServerAndStopsIt()
        {
            config.AWPIServers.Add(web);
            NewServer().Start();
            Assert.True(trace.WaitFor(Status(web, ConnectionStatus.Connected)));
            RemoveAWPIObjectRequestMessage remove = new RemoveAWPIObjectRequestMessage { UserCredentials = CredentialsOf(ann), UniqueId = web.UniqueId };
            Assert.Equal(UserStatus.UserValidated, Request<RemoveAWPIObjectResponseMessage>(remove).UserStatus);
            Assert.Empty(SavedConfig().AWPIServers);
            Assert.True(trace.WaitFor(Status(web, ConnectionStatus.Disconnected)));
        }

        [Fact]
        public void GetEventQueuesNamesTheMessageQueueClientsQueueWhileOneIsConfigured()
        {
            config.AWPIClients.Add(events);
            NewServer().Start();
            GetEventQueuesResponseMessage queues = Request<GetEventQueuesResponseMessage>(new GetEventQueuesRequestMessage { UserCredentials = CredentialsOf(sam) });
            Assert.Equal(events.QueuePath, Assert.Single(queues.EventQueues).MessageQueue);
            Assert.True(System.Messaging.MessageQueue.Exists(events.QueuePath));
            // The reply is ignored, but Request still waits for it, so the next query goes out
            // after the remove has been answered.
            Request<RemoveAWPIObjectResponseMessage>(new RemoveAWPIObjectRequestMessage { UserCredentials = CredentialsOf(ann), UniqueId = events.UniqueId });
            queues = Request<GetEventQueuesResponseMessage>(new GetEventQueuesRequestMessage { UserCredentials = CredentialsOf(sam) });
            Assert.Equal(EventQueueStatus.QueueNotFoundOrOpened, queues.EventQueueStatus);
        }

        [Fact]
        public void LateEventQueuesResponseGoesToTheReplyQueueUnderItsReturnAddress()
        {
            // Built over a server that is never started; the handler is called directly as if a
            // client had raised the event.
            AlarmWatchAdministration administration = new AlarmWatchAdministration(NewServer(), CultureInfo.CurrentCulture);
            string label = Guid.NewGuid().ToString();
            // The GUID passed as the message's last argument is what Reply matches against the
            // reply's label.
            administration.awpiClientConfiguration_OnGetEventQueuesResponseReceivedEvent(
                this, new GetEventQueuesResponseMessage(UserStatus.UserValidated, EventQueueStatus.QueueLocated, null, label));
            Assert.Equal(EventQueueStatus.QueueLocated, Reply<GetEventQueuesResponseMessage>(label, 20).EventQueueStatus);
        }

        [Fact]
        public void TestServerSettingsTriesTheHttpSocketAndReportsTheError()
        {
            config.AWPIServers.Add(web);
            NewServer().Start();
            // Starting and then stopping leaves a port that was just freed and has nothing
            // listening.
            HttpServer stopped = new HttpServer();
            stopped.Stop();
            // The three checks cover a configured server found by UniqueId, an unsaved
            // configuration for the live port, and one for the dead port, which must fail with
            // results.
            Assert.True(TestServerSettings(new TestSettings { UniqueId = web.UniqueId }).Passed);
            Assert.True(TestServerSettings(new TestSettings { AwpiConfiguration = HttpSocket("New", http.Port) }).Passed);
            TestResultsEventArgs failed = TestServerSettings(new TestSettings { AwpiConfiguration = HttpSocket("Gone", stopped.Port) });
            Assert.False(failed.Passed);
            Assert.NotEmpty(failed.Results);
        }

        [Fact]
        public void PingPublishesTheServersStatusAndNeitherPingNorGetAWPIUpdatesIsAnswered()
        {
            config.AWPIServers.Add(web);
            NewServer().Start();
            Assert.True(trace.WaitFor(Status(web, ConnectionStatus.Connected)));
            trace.Clear();
            // Send does not wait, so both requests are queued before any reply is read.
            string ping = Send(new PingMessage());
            string updates = Send(new GetAWPIUpdatesRequestMessage { UserCredentials = CredentialsOf(ann) });
            // The Connected line appears again after Clear, which shows the ping made the server
            // publish its status.
            Assert.True(trace.WaitFor(Status(web, ConnectionStatus.Connected)));
            // Reply discards replies with other labels while it waits, so the second, shorter wait
            // only confirms nothing else arrived for the updates request.
            Assert.Null(Reply<PingMessage>(ping, 3));
            Assert.Null(Reply<PingMessage>(updates, 1));
        }

        [Fact]
        public void AFileCreatedOrDeletedInThePlugInDirectoryRestartsThePlugInsEvenAfterAFailedRestart()
        {
            string plugIns = Directory.CreateDirectory(Path.Combine(directory, "plug-ins")).FullName;
            // The plug-in directory holds a copy of the server's own assembly, so there is
            // something to load from it.
            File.Copy(typeof(AlarmWatchServer).Assembly.Location, Path.Combine(plugIns, "AlarmWatchServer.exe"));
            NewServer(plugIns).Start();
            // A client configuration without a queue path is sent as an update; the wait below
            // expects the trace to contain "not handled".
            events.QueuePath = null;
            Send(new UpdateAWPIObjectRequestMessage { UserCredentials = CredentialsOf(ann), AWPIBaseConfiguration = events });
            Assert.True(trace.WaitFor("not handled"));
            config.AWPIServers.Add(web);
            // Web is written to the file while the server runs, so only a restart that rereads the
            // file will bring it up.
            config.Save();
            // Creating a file in the watched directory triggers the restart; the Connected line
            // shows it happened after the earlier failed update.
            File.WriteAllText(Path.Combine(plugIns, "new.dll"), string.Empty);
            Assert.True(trace.WaitFor(Status(web, ConnectionStatus.Connected)));
            trace.Clear();
            File.Delete(Path.Combine(plugIns, "new.dll"));
            // Deleting the file restarts again, so the server disconnects and then reconnects.
            Assert.True(trace.WaitFor(Status(web, ConnectionStatus.Disconnected)));
            Assert.True(trace.WaitFor(Status(web, ConnectionStatus.Connected)));
        }

        private AlarmWatchServer NewServer(string configurationObjectDirectory = null)
        {
            // Saving first makes the server read every change made to config so far.
            config.Save();
            // Without an argument, plug-ins are looked for in the test's own base directory.
            return new AlarmWatchServer(Path.Combine(directory, "alarmwatch.xml"), configurationObjectDirectory ?? AppDomain.CurrentDomain.BaseDirectory, CultureInfo.CurrentCulture);
        }

        private AlarmWatchServerConfig SavedConfig()
        {
            return AlarmWatchServerConfig.Open(Path.Combine(directory, "alarmwatch.xml"), directory);
        }

        private AWPISHttpSocketConfiguration HttpSocket(string name, int port)
        {
            // The queueIndex suffix makes the name, and so the traced status line, unique to this
            // instance.
            return new AWPISHttpSocketConfiguration { UniqueId = Guid.NewGuid(), Name = name + queueIndex, Host = "127.0.0.1", Port = port };
        }

        private static UserCredentials CredentialsOf(User user)
        {
            return new UserCredentials { UserName = user.UserName, Password = user.Password };
        }

        private static string Status(AWPISHttpSocketConfiguration server, ConnectionStatus status)
        {
            // This exact text is searched for in the trace; WaitFor matches it anywhere, not only
            // as a whole line.
            return string.Format("server {0} is {1}", server.Name, status);
        }

        private UserStatus UserStatusOf(string userName, string password)
        {
            UserCredentials credentials = new UserCredentials { UserName = userName, Password = password };
            return Request<GetUserStatusResponseMessage>(new GetUserStatusRequestMessage { UserCredentials = credentials }).UserStatus;
        }

        private AddUserStatus AddUser(UserCredentials caller, string userName, AlarmWatchPermission permissions)
        {
            UserCredentials credentials = new UserCredentials { UserName = userName, Password = "secret" };
            AddUserRequestMessage request = new AddUserRequestMessage { UserCredentials = caller, NewUserCredentials = credentials, AlarmWatchPermissions = permissions };
            return Request<AddUserResponseMessage>(request).AddUserStatus;
        }

        private TestResultsEventArgs TestServerSettings(TestSettings testSettings)
        {
            TestServerSettingsRequestMessage request = new TestServerSettingsRequestMessage { UserCredentials = CredentialsOf(ann), TestSettings = testSettings };
            return Request<TestServerSettingsResponseMessage>(request).TestResults;
        }

        private T Request<T>(IMessage request) where T : class
        {
            return Reply<T>(Send(request), 20);
        }

        private string Send(IMessage request)
        {
            string label = Guid.NewGuid().ToString();
            // "." addresses the queue on the local machine; the path depends on queueIndex,
            // matching the server built from config.
            new MessageQueueSending(MessageQueueAdministrativeCommon.GetRequestQueuePath(".", queueIndex), MessageQueue.GetDefaultUserRights())
                .Send(label, request, TimeSpan.FromMinutes(1));
            return label;
        }

        /// <returns>The reply under the label, or null when none comes within the seconds.</returns>
        private T Reply<T>(string label, int seconds) where T : class
        {
            System.Messaging.MessageQueue replies = new System.Messaging.MessageQueue(MessageQueueAdministrativeCommon.GetReplyQueuePath(".", queueIndex));
            DateTime end = DateTime.Now.AddSeconds(seconds);
            try
            {
                while (DateTime.Now < end)
                {
                    // Waits only for the time left before the deadline; a timeout raises
                    // MessageQueueException, which ends the loop with null.
                    System.Messaging.Message message = replies.Receive(end - DateTime.Now);
                    if (message.Label == label)
                    {
                        // The stream is rewound before the XML reply body is deserialized.
                        message.BodyStream.Position = 0;
                        return (T)new XmlSerializer(typeof(T)).Deserialize(message.BodyStream);
                    }
                }
            }
            catch (System.Messaging.MessageQueueException)
            {
            }
            return null;
        }

        /// <summary>
        /// Collects all trace output as one string; Write and Clear take the lock so concurrent
        /// writers do not lose text.
        /// </summary>
        private class TraceLines : TraceListener
        {
            private string text = string.Empty;

            public override void Write(string message)
            {
                lock (this)
                {
                    text += message;
                }
            }

            public override void WriteLine(string message)
            {
                Write(message + Environment.NewLine);
            }

            public bool WaitFor(string line)
            {
                // Polls up to 100 times at 200 ms, about 20 seconds, stopping early once the text
                // appears.
                for (int i = 0; i < 100 && !text.Contains(line); i++)
                {
                    Thread.Sleep(200);
                }
                // The result is checked again so a line that arrived during the last sleep still
                // counts.
                return text.Contains(line);
            }

            public void Clear()
            {
                lock (this)
                {
                    text = string.Empty;
                }
            }
        }

        /// <summary>
        /// An HTTP server on a free loopback port that answers every request with 200 OK.
        /// </summary>
        private class HttpServer
        {
            /// <summary>
            /// Port 0 lets the system choose a free loopback port; the real port is read after
            /// Start.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public HttpServer()
            {
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // A background thread does not keep the test process alive after the tests finish.
                new Thread(Answer) { IsBackground = true }.Start();
            }

            public int Port { get; private set; }

            public void Stop()
            {
                listener.Stop();
            }

            private void Answer()
            {
                // A fixed HTTP/1.0 response with an empty body, sent to every connection.
                byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 0\r\n\r\n");
                try
                {
                    while (true)
                    {
                        // Each connection is served once and then closed; the loop ends when Stop
                        // makes AcceptTcpClient throw.
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            // Reads at most one 4096-byte chunk of the request and ignores its
                            // content before answering.
                            client.GetStream().Read(new byte[4096], 0, 4096);
                            client.GetStream().Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // Stopped.
                }
            }
        }
    }
}
