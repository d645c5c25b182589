using System.Collections.Generic;

namespace BaseData
{
    /// <summary>
    /// The current user and the state shared by the whole program.
    /// </summary>
    public static class GlobalUser
    {
        /// <summary>
        /// The current user as the server describes it; null until a user is made current.
        /// </summary>
        public static UserModel UserInfo { get; private set; }

        /// <summary>
        /// The current user's login record on this machine.
        /// </summary>
        public static LoginUserModel logUserModel { get; private set; } = new LoginUserModel();

        /// <summary>
        /// The current user's settings (saved with UserConfig.SaveConfig).
        /// </summary>
        public static UserConfigModel userConfig { get; private set; } = new UserConfigModel();

        /// <summary>
        /// The IM connection is up.
        /// </summary>
        public static bool IsOnline { get; set; }

        /// <summary>
        /// The developer tools may be opened.
        /// </summary>
        public static bool IsCanDebug { get; set; }

        /// <summary>
        /// The current user belongs to a company.
        /// </summary>
        public static bool IsCompUser
        {
            get { return UserInfo.CompID != 0; }
        }

        /// <summary>
        /// The web pages' version, handed to the pages to tell their cache apart.
        /// </summary>
        public static string WebVer { get; set; }

        /// <summary>
        /// The ids of the groups whose messages make no sound.
        /// </summary>
        public static List<string> SilenceGroupList { get; set; }

        /// <summary>
        /// The name of a running user's mutex, before the user id.
        /// </summary>
        public static string MutexBefore
        {
            get { return "evtafen_user_"; }
        }

        /// <summary>
        /// The name of a running user's pipe, before the user id.
        /// </summary>
        public static string PipeNameBefore
        {
            get { return "evtafen_pipe_"; }
        }

        /// <summary>
        /// Makes the user current, with that user's saved settings and login record (a new
        /// record, receiving into the user's folder, when the user never logged in here).
        /// </summary>
        public static void InitializeGlobalUser(UserModel user)
        {
            UserInfo = user;
            userConfig = UserConfig.Load(user.UserID);
            logUserModel = LoginUser.GetLoggUser(user.UserID) ?? new LoginUserModel
            {
                UserID = user.UserID,
                Mdt = user.Mdt,
                RealName = user.RealName,
                DataPath = DirManage.Instance.ReceiveFileDir(user.Mdt)
            };
        }
    }
}
