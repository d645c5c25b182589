// Stand-in for FSLib.IPMessager.Entity.Message and MessageEventArgs (LAN messenger library).
using System;

namespace FSLib.IPMessager.Entity
{
    /// <summary>
    /// A message received from a host.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// The plain text of the message.
        /// </summary>
        public string NormalMsg { get; set; }
    }

    /// <summary>
    /// Arguments of a received text message.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps a received message.
        /// </summary>
        public MessageEventArgs(Message message)
        {
            Message = message;
        }

        /// <summary>
        /// The message.
        /// </summary>
        public Message Message { get; }
    }
}
