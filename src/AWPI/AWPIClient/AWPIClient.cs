namespace SelvoVan.AWPI.AWPIClient
{
    /// <summary>
    /// An AWPI client plug-in.
    /// </summary>
    public abstract class AWPIClient
    {
        public abstract void Start();

        public abstract void Stop();
    }

    /// <summary>
    /// A client that offers a message queue; MessageQueue is its path.
    /// </summary>
    public interface IMessageQueueProvider
    {
        string MessageQueue { get; }
    }
}
