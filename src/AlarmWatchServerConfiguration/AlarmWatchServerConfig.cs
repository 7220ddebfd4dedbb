/*
 * Holds the server's AWPI server and client settings and its users, and reads and writes them as
 * XML through one shared XmlSerializer. Open loads it and sets the file path that Save later
 * writes back to. GetUser and Remove search the lists by name or id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SelvoVan.AlarmWatchManagerAPI;
using SelvoVan.AWPIConfiguration.AWPIBaseConfiguration;
using SelvoVan.AWPIConfiguration.AWPIClientConfiguration;
using SelvoVan.AWPIConfiguration.AWPIServerConfiguration;

namespace SelvoVan.AlarmWatchServer.AlarmWatchServerConfiguration
{
    /// <summary>
    /// The server's XML configuration file.
    /// </summary>
    public class AlarmWatchServerConfig
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(AlarmWatchServerConfig));
        /// <summary>
        /// XmlSerializer skips private fields, so the path is never written to the file. Only Open
        /// sets it.
        /// </summary>
        private string configFilePath;

        /// <summary>
        /// Empty lists mean a configuration opened for a file that doesn't exist yet can be used
        /// and saved at once.
        /// </summary>
        public AlarmWatchServerConfig()
        {
            AWPIServers = new List<AWPIServerConfiguration>();
            AWPIClients = new List<AWPIClientConfiguration>();
            Users = new List<User>();
        }

        public int AdministrativeQueueIndex { get; set; }

        public List<AWPIServerConfiguration> AWPIServers { get; set; }

        public List<AWPIClientConfiguration> AWPIClients { get; set; }

        public List<User> Users { get; set; }

        /// <summary>
        /// Reads the file, or gives an empty configuration for that path when it doesn't exist yet.
        /// </summary>
        public static AlarmWatchServerConfig Open(string configFilePath, string configurationObjectDirectory)
        {
            AlarmWatchServerConfig config = new AlarmWatchServerConfig();
            if (File.Exists(configFilePath))
            {
                using (FileStream stream = File.OpenRead(configFilePath))
                {
                    config = (AlarmWatchServerConfig)serializer.Deserialize(stream);
                }
            }
            // The path is set after the read so that it holds for both the loaded and the empty
            // configuration.
            config.configFilePath = configFilePath;
            return config;
        }

        public void Save()
        {
            // File.Create overwrites any existing file, and this needs the path that Open set.
            using (FileStream stream = File.Create(configFilePath))
            {
                serializer.Serialize(stream, this);
            }
        }

        public List<AWPIBaseConfiguration> GetClientConfigurations()
        {
            return AWPIClients.ConvertAll(client => (AWPIBaseConfiguration)client);
        }

        /// <summary>
        /// The user of that name, whatever its case; null when there is none.
        /// </summary>
        public User GetUser(string userName)
        {
            // With ignoreCase true, "Admin" matches a stored "admin". Find returns the first
            // match.
            return Users.Find(user => string.Compare(user.UserName, userName, true) == 0);
        }

        /// <summary>
        /// Removes the server, client or user with that id.
        /// </summary>
        public void Remove(Guid uniqueId)
        {
            // Every entry with the id is removed from all three lists. When there is no match,
            // nothing changes.
            AWPIServers.RemoveAll(server => server.UniqueId == uniqueId);
            AWPIClients.RemoveAll(client => client.UniqueId == uniqueId);
            Users.RemoveAll(user => user.UniqueId == uniqueId);
        }
    }
}
