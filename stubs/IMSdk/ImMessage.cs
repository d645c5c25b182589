// Stands in for the IM cloud service's client SDK (the vendor library the IM module wraps): one
// message or notice as the service delivers it.
namespace IMSdk
{
    /// <summary>
    /// A message or notice as the IM service stores and delivers it (the JSON of the service's
    /// replies; the texts travel as UTF-8 bytes).
    /// </summary>
    public class ImMessage
    {
        /// <summary>Type of a text message.</summary>
        public const int Text = 1;
        /// <summary>Type of a read receipt: the receiver read <see cref="RefMsgId"/>.</summary>
        public const int Read = 2;
        /// <summary>Type of a withdraw notice: the sender withdrew <see cref="RefMsgId"/>.</summary>
        public const int WithDraw = 3;

        /// <summary>Message id, made by the sending SDK (the service makes it for its own notices).</summary>
        public string MsgId;
        /// <summary>Sender's user id.</summary>
        public string Sender;
        /// <summary>Receiver's user id, or the group's id for a group message.</summary>
        public string Receiver;
        /// <summary>0 = between two users, 1 = in a group (set by the service).</summary>
        public int SessionType;
        /// <summary>When the service took the message: milliseconds since 1970-01-01 UTC, as text.</summary>
        public string DateCreated;
        /// <summary><see cref="Text"/>, <see cref="Read"/> or <see cref="WithDraw"/>.</summary>
        public int Type;
        /// <summary>For a receipt or notice: the id of the message it is about.</summary>
        public string RefMsgId;
        /// <summary>The text, UTF-8.</summary>
        public byte[] Content;
        /// <summary>The sender's extra data, UTF-8.</summary>
        public byte[] UserData;
        /// <summary>True when the service stored it while the receiver was offline.</summary>
        public bool Offline;
    }
}
