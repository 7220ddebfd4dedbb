using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelvoVan.AlarmWatchServer.AlarmWatchServerConfiguration;
using SelvoVan.AWPIConfiguration.AWPIBaseConfiguration;

namespace SelvoVan.AWPI.AWPIBase
{
    using AWPIClient = SelvoVan.AWPI.AWPIClient.AWPIClient;
    using AWPIServer = SelvoVan.AWPI.AWPIServer.AWPIServer;

    /// <summary>
    /// Makes the AWPI object of its own plug-in for a configuration, and null for any other.
    /// </summary>
    public interface IAWPIObjectFactory
    {
        object CreateObject(AWPIBaseConfiguration configuration);
    }

    /// <summary>
    /// Finds the AWPI plug-ins in a directory and makes their objects for a configuration.
    /// </summary>
    public static class AWPIDiscovery
    {
        private static List<IAWPIObjectFactory> objectFactories = new List<IAWPIObjectFactory>();

        /// <summary>
        /// Registers the object factories of the assemblies in the directory; assemblies that hold
        /// no plug-in are passed over.
        /// </summary>
        public static void FindAWPITypes(string directory)
        {
            List<IAWPIObjectFactory> factories = new List<IAWPIObjectFactory>();
            foreach (string file in Directory.GetFiles(directory))
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (extension != ".dll" && extension != ".exe")
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    if (!type.IsAbstract && typeof(IAWPIObjectFactory).IsAssignableFrom(type))
                    {
                        factories.Add((IAWPIObjectFactory)Activator.CreateInstance(type));
                    }
                }
            }
            objectFactories = factories;
        }

        /// <summary>
        /// Fills the lists with one object for each configured client and server.
        /// </summary>
        public static void PopulateAWPIs(AlarmWatchServerConfig config, List<AWPIClient> clients, List<AWPIServer> servers)
        {
            clients.Clear();
            servers.Clear();
            foreach (AWPIBaseConfiguration configuration in config.AWPIClients)
            {
                AddObject(configuration, clients);
            }
            foreach (AWPIBaseConfiguration configuration in config.AWPIServers)
            {
                AddObject(configuration, servers);
            }
        }

        private static void AddObject<T>(AWPIBaseConfiguration configuration, List<T> awpiObjects)
        {
            foreach (IAWPIObjectFactory factory in objectFactories)
            {
                object awpiObject = factory.CreateObject(configuration);
                if (awpiObject != null)
                {
                    awpiObjects.Add((T)awpiObject);
                    return;
                }
            }
            System.Diagnostics.Trace.WriteLine(string.Format("No AWPI plug-in found for {0}", configuration.Name));
        }
    }
}
