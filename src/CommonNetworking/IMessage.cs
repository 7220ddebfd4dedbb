using System;

namespace SelvoVan.CommonNetworking
{
    /// <summary>
    /// A request or response message that travels as XML on a message queue.
    /// </summary>
    public interface IMessage
    {
    }

    public delegate void MessageReceivedEvent(object sender, MessageReceivedEventArgs eventArgs);

    /// <summary>
    /// A received message and the label that it came under.
    /// </summary>
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(IMessage message, string label)
        {
            Message = message;
            Label = label;
        }

        public IMessage Message { get; private set; }

        public string Label { get; private set; }
    }
}
