namespace CYDEVEX.Model
{
    /// <summary>
    /// A message as the pages get it; the property names are the JSON keys the pages read.
    /// </summary>
    public class MsgModel
    {
        /// <summary>Sender's user id.</summary>
        public string SendId { get; set; }
        /// <summary>Receiver's user id (a group id when SessionType is 1).</summary>
        public string ReceiveId { get; set; }
        /// <summary>"yyyy-MM-dd HH:mm:ss".</summary>
        public string Date { get; set; }
        /// <summary>Message id (for a notice: the message it is about).</summary>
        public string MsgId { get; set; }
        /// <summary>0 = between two users, 1 = group.</summary>
        public int SessionType { get; set; }
        /// <summary>The text: a JSON array for chat, other text for a server push.</summary>
        public string MsgContent { get; set; }
        /// <summary>The sender's extra data (the message state).</summary>
        public string UserData { get; set; }
        /// <summary>For a notice: its kind (ECMessageType).</summary>
        public int MsgType { get; set; }
    }
}
