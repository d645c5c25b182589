using System.Collections.Generic;

namespace BaseData
{
    /// <summary>
    /// The current user's search records, newest first, kept in User/&lt;id&gt;/UserSearch.json.
    /// </summary>
    public static class UserSearch
    {
        private const string FileName = "UserSearch.json";

        /// <summary>
        /// Records a search; an earlier record of the same resource is replaced.
        /// </summary>
        public static void AddUserSearch(UserSearchModel model)
        {
            List<UserSearchModel> list = GetUserSearchList();
            list.RemoveAll(s => s.ResType == model.ResType && s.SearchId == model.SearchId);
            list.Insert(0, model);
            DataFile.Write(DataFile.UserFile(GlobalUser.UserInfo.UserID, FileName), list);
        }

        /// <summary>
        /// The current user's search records, newest first.
        /// </summary>
        public static List<UserSearchModel> GetUserSearchList()
        {
            return DataFile.Read<List<UserSearchModel>>(DataFile.UserFile(GlobalUser.UserInfo.UserID, FileName)) ?? new List<UserSearchModel>();
        }
    }
}
