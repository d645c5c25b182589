/*
 * Holds one named mutex per logged-in account so the same account cannot run in two processes, and
 * saves login records and settings after a successful login. Both login paths build a
 * LoginUserModel and pass it to Enter. Enter claims the mutex before anything is written, so a
 * rejected login leaves stored records and settings unchanged.
 */
using System;
using System.Threading;
using BaseData;

namespace BaseUI
{
    /// <summary>
    /// 登录后的本地处理：登录记录、记住密码、自动登录、客户端类型，以及账户运行标记
    /// </summary>
    public class LoginHandler
    {
        /// <summary>
        /// 单例
        /// </summary>
        public static LoginHandler Instance { get; } = new LoginHandler();

        /// <summary>
        /// 本进程登录的账户的互斥体（GlobalUser.MutexBefore + 用户ID），进程结束前一直持有，
        /// 协议启动时据此找到已登录的账户
        /// </summary>
        private Mutex userMutex;

        /// <summary>
        /// Name of the mutex currently held, so logging in again as the same account does not
        /// collide with its own mutex.
        /// </summary>
        private string userMutexName;

        private LoginHandler()
        {
        }

        /// <summary>
        /// 账号密码登录成功后：保存登录记录、密码（记住时）、自动登录与客户端类型（工作站模式时连同工作站地址）
        /// </summary>
        public bool LoginLocal(UserModel user, bool isAutoLogin, ClientType clientType, string stationAddress, string loginName, string password, bool isRemember, ref string error)
        {
            // The earlier record only contributes DataPath, which keeps the user's receive folder
            // across logins; an empty value means Enter assigns one.
            LoginUserModel old = LoginUser.GetLoggUser(user.UserID);
            LoginUserModel record = new LoginUserModel()
            {
                UserID = user.UserID,
                Mdt = user.Mdt,
                RealName = user.RealName,
                LoginName = loginName,
                RememberPassword = isRemember,
                DataPath = old == null ? "" : old.DataPath
            };
            if (!Enter(user, record, ref error))
            {
                return false;
            }
            // The plain password goes into the in-memory config; the stored
            // UserConfig.LoginPassword is encoded when remembered and cleared otherwise.
            GlobalUser.userConfig.LoginPassword = password;
            UserConfig.LoginPassword = isRemember ? Encrypt.Encode(password) : "";
            SysConfigModel config = SysConfig.GetSysConfig();
            config.AutoLogin = isAutoLogin;
            config.clientType = clientType;
            // StationAddress is replaced only in workstation mode; other modes keep the saved
            // value.
            if (clientType == ClientType.WorkStation)
            {
                config.StationAddress = stationAddress;
            }
            SysConfig.SaveSysConfig(config);
            return true;
        }

        /// <summary>
        /// 协议链接登录：用 WebAPI.ValidateHead 中的令牌登录，沿用本机的登录记录和设置
        /// </summary>
        public bool SetProtocolAutoLogin(ref string msg)
        {
            UserModel user;
            try
            {
                user = ApiHelper.LoginByToken();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
            // Any client type other than Client needs a company user, so CompID 0 is rejected.
            if (SysConfig.GetSysConfig().clientType != ClientType.Client && user.CompID == 0)
            {
                msg = "工作站只允许企业用户使用！";
                return false;
            }
            WebAPI.ValidateHead = user.Token;
            // An existing record is reused as is, so its DataPath and remember-password choice
            // stay; a new record takes LoginName from UserName.
            LoginUserModel record = LoginUser.GetLoggUser(user.UserID) ?? new LoginUserModel()
            {
                UserID = user.UserID,
                Mdt = user.Mdt,
                RealName = user.RealName,
                LoginName = user.UserName
            };
            return Enter(user, record, ref msg);
        }

        /// <summary>
        /// 标记账户在本进程运行（已在别的进程运行时失败），记为最近登录的账户并载入其用户数据
        /// </summary>
        private bool Enter(UserModel user, LoginUserModel record, ref string error)
        {
            string name = GlobalUser.MutexBefore + user.UserID;
            if (userMutexName != name)
            {
                bool isNew;
                // The mutex is requested with initiallyOwned true. If isNew comes back false, the
                // name already exists, for example held by another process running this account,
                // and the login is refused.
                Mutex mutex = new Mutex(true, name, out isNew);
                if (!isNew)
                {
                    mutex.Dispose();
                    error = "该账号已经登录！";
                    return false;
                }
                // Switching accounts in the same process releases the previous account's mutex.
                userMutex?.Dispose();
                userMutex = mutex;
                userMutexName = name;
            }
            if (string.IsNullOrEmpty(record.DataPath))
            {
                // Filled only when empty, so a folder already in the record is kept.
                record.DataPath = DirManage.Instance.ReceiveFileDir(user.Mdt);
            }
            LoginUser.AddLoggUser(record);
            GlobalUser.InitializeGlobalUser(user);
            return true;
        }
    }
}
