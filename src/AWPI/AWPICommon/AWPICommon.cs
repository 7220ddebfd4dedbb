using System;
using SelvoVan.AWPIConfiguration.AWPIBaseConfiguration;

namespace SelvoVan.AWPI.AWPICommon
{
    public enum ConnectionStatus
    {
        Disconnected,
        Connected
    }

    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(ConnectionStatus connectionStatus)
        {
            ConnectionStatus = connectionStatus;
        }

        public ConnectionStatus ConnectionStatus { get; private set; }
    }

    public delegate void ConnectionEvent(ConnectionEventArgs e);

    /// <summary>
    /// What to test: the AWPI object with UniqueId, and the settings to try on it.
    /// </summary>
    public class TestSettings
    {
        public Guid UniqueId { get; set; }

        public AWPIBaseConfiguration AwpiConfiguration { get; set; }
    }

    /// <summary>
    /// Whether a test passed, and what it found.
    /// </summary>
    public class TestResultsEventArgs : EventArgs
    {
        public TestResultsEventArgs()
        {
        }

        public TestResultsEventArgs(bool passed, string results)
        {
            Passed = passed;
            Results = results;
        }

        public bool Passed { get; set; }

        public string Results { get; set; }
    }

    public interface ITestableAWPIObject
    {
        TestResultsEventArgs DoTest(TestSettings testSettings);
    }
}
