// Stand-in for the configuration classes of IPMessagerNet.Config (the LAN messenger client
// program): the settings the callers fill in.
using System.Collections.Generic;
using FSLib.IPMessager.Entity;

namespace IPMessagerNet.Config
{
    /// <summary>
    /// The client configuration.
    /// </summary>
    public class ClientConfig
    {
        /// <summary>Theme name.</summary>
        public string Themes { get; set; }
        /// <summary>Settings of the LAN client.</summary>
        public FSLib.IPMessager.Entity.Config IPMClientConfig { get; set; }
        /// <summary>Away messages.</summary>
        public List<string> AbsenceMessage { get; set; }
        /// <summary>Host groups.</summary>
        public SerializableDictionary<string, string> HostGroupConfig { get; set; }
        /// <summary>How hosts are shown.</summary>
        public HostInfoConfig HostInfo { get; set; }
        /// <summary>Chat window settings.</summary>
        public ChatAreaConfig ChatConfig { get; set; }
        /// <summary>Function settings.</summary>
        public ClientFunctionConfig FunctionConfig { get; set; }
    }

    /// <summary>
    /// How hosts are shown and announced.
    /// </summary>
    public class HostInfoConfig
    {
        /// <summary>Which name shows a host.</summary>
        public HostNameDisplayStyle DisplayStyle { get; set; }
        /// <summary>Notes on hosts.</summary>
        public SerializableDictionary<string, string> HostMemo { get; set; }
        /// <summary>Tips when hosts go offline.</summary>
        public HostBallonTip HostOfflineTip { get; set; }
        /// <summary>Tips when hosts come online.</summary>
        public HostBallonTip HostOnlineTip { get; set; }
        /// <summary>Hosts with an offline tip.</summary>
        public List<string> OfflineTip { get; set; }
        /// <summary>Hosts with an online tip.</summary>
        public List<string> OnlineTip { get; set; }
        /// <summary>No tips in quiet mode.</summary>
        public bool DisableHostTipInQuite { get; set; }
    }

    /// <summary>
    /// Chat window settings.
    /// </summary>
    public class ChatAreaConfig
    {
        /// <summary>Ctrl+Enter sends.</summary>
        public bool EnableCtrlEnterShortKey { get; set; }
    }

    /// <summary>
    /// Function settings.
    /// </summary>
    public class ClientFunctionConfig
    {
        /// <summary>Folder sizes are calculated when folders are offered.</summary>
        public bool Share_CalculateFolderSize { get; set; }
    }

    /// <summary>
    /// Which name shows a host.
    /// </summary>
    public enum HostNameDisplayStyle
    {
        GroupName
    }

    /// <summary>
    /// Which hosts get tips.
    /// </summary>
    public enum HostBallonTip
    {
        All
    }
}
