using System.Drawing;
using Newtonsoft.Json;

namespace BaseData
{
    /// <summary>
    /// An account that logged in on this machine.
    /// </summary>
    public class LoginUserModel
    {
        /// <summary>
        /// The user's id.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// The user's account number.
        /// </summary>
        public string Mdt { get; set; } = "";

        /// <summary>
        /// The user's real name.
        /// </summary>
        public string RealName { get; set; } = "";

        /// <summary>
        /// The name typed at login.
        /// </summary>
        public string LoginName { get; set; } = "";

        /// <summary>
        /// The password is kept for auto-login.
        /// </summary>
        public bool RememberPassword { get; set; }

        /// <summary>
        /// The folder received files go to, ending with a separator.
        /// </summary>
        public string DataPath { get; set; } = "";

        /// <summary>
        /// The avatar, shown when choosing an account; not stored.
        /// </summary>
        [JsonIgnore]
        public Image Logo { get; set; }
    }
}
