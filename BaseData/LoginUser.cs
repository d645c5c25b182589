using System.Collections.Generic;

namespace BaseData
{
    /// <summary>
    /// The accounts that logged in on this machine, most recent first, kept in LoginUser.json.
    /// </summary>
    public static class LoginUser
    {
        private const string FileName = "LoginUser.json";

        /// <summary>
        /// All the accounts; [0] is the most recent login.
        /// </summary>
        public static List<LoginUserModel> GetLoggUserList()
        {
            return DataFile.Read<List<LoginUserModel>>(FileName) ?? new List<LoginUserModel>();
        }

        /// <summary>
        /// The account of the user; null when it never logged in here.
        /// </summary>
        public static LoginUserModel GetLoggUser(int userId)
        {
            return GetLoggUserList().Find(u => u.UserID == userId);
        }

        /// <summary>
        /// Records a login: the account goes first, replacing its earlier record.
        /// </summary>
        public static bool AddLoggUser(LoginUserModel model)
        {
            List<LoginUserModel> list = GetLoggUserList();
            list.RemoveAll(u => u.UserID == model.UserID);
            list.Insert(0, model);
            return DataFile.Write(FileName, list);
        }

        /// <summary>
        /// Removes the account from the list.
        /// </summary>
        public static bool DelLoggUser(int userId)
        {
            List<LoginUserModel> list = GetLoggUserList();
            list.RemoveAll(u => u.UserID == userId);
            return DataFile.Write(FileName, list);
        }

        /// <summary>
        /// Sets one property (column) of the user's account, e.g. "DataPath", or
        /// "RememberPassword" to 1; false for an unknown user, column or value.
        /// </summary>
        public static bool UpdateLogUser(int userId, string column, object value)
        {
            List<LoginUserModel> list = GetLoggUserList();
            LoginUserModel user = list.Find(u => u.UserID == userId);
            return user != null && UserConfig.SetProperty(user, column, value) && DataFile.Write(FileName, list);
        }
    }
}
