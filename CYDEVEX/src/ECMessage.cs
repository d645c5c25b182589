namespace CYDEVEXDemo_CSharp
{
    /// <summary>
    /// Kind of an <see cref="ECMessage"/>: a text, or a notice about an earlier message.
    /// </summary>
    public enum ECMessageType
    {
        MessageType_Text = 1,
        MessageType_ReadNotice = 2,
        MessageType_WithDrawNotice = 3
    }

    /// <summary>
    /// A message or notice from the IM service.
    /// </summary>
    public class ECMessage
    {
        /// <summary>Sender's user id.</summary>
        public string sender;
        /// <summary>Receiver's user id.</summary>
        public string receiver;
        /// <summary>When the service took it: milliseconds since 1970-01-01 UTC, as text.</summary>
        public string dateCreated;
        /// <summary>Message id.</summary>
        public string msgId;
        /// <summary>For a notice: the id of the message it is about.</summary>
        public string userDataMsgId;
        /// <summary>0 = between two users, 1 = in a group (the receiver is the group's id).</summary>
        public int sessionType;
        /// <summary>Text or notice kind.</summary>
        public ECMessageType msgType;
        /// <summary>The text as UTF-8 bytes (see <see cref="CYDEVEX.CYDEVEXCall.Utf8ByteToDefaultString"/>).</summary>
        public byte[] msgContent;
        /// <summary>The sender's extra data (the message state) as UTF-8 bytes.</summary>
        public byte[] userData;
    }
}
