/*
 * Carries one LAN file transfer's state as JSON for page script; Size and Speed are preformatted
 * text and Progress is a percentage.
 */
namespace evtafen
{
    public class LanFileModel
    {
        public ulong MsgID { get; set; }

        public string TargetUser { get; set; }

        public string FileName { get; set; }

        public string FullPath { get; set; }

        public string Size { get; set; }

        public bool IsSend { get; set; }

        public string Speed { get; set; }

        public double Progress { get; set; }

        public bool IsComplete { get; set; }

        public string UserName { get; set; }

        public bool IsFile { get; set; }
    }
}
