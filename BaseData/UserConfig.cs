using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace BaseData
{
    /// <summary>
    /// The current user's settings (GlobalUser.userConfig), kept in User/&lt;id&gt;/UserConfig.json.
    /// </summary>
    public static class UserConfig
    {
        private const string FileName = "UserConfig.json";
        private const string PasswordFile = "LoginPassword.txt";

        /// <summary>
        /// The current user's password kept for auto-login: set with the encoded text, stored as
        /// such in User/&lt;id&gt;/LoginPassword.txt, and read back decoded.
        /// </summary>
        public static string LoginPassword
        {
            get
            {
                string encoded = DataFile.Read<string>(DataFile.UserFile(GlobalUser.UserInfo.UserID, PasswordFile));
                return string.IsNullOrEmpty(encoded) ? "" : Encrypt.Decode(encoded);
            }
            set
            {
                DataFile.Write(DataFile.UserFile(GlobalUser.UserInfo.UserID, PasswordFile), value ?? "");
            }
        }

        /// <summary>
        /// Saves GlobalUser.userConfig for the current user; false when it cannot be written.
        /// </summary>
        public static bool SaveConfig()
        {
            return DataFile.Write(DataFile.UserFile(GlobalUser.UserInfo.UserID, FileName), GlobalUser.userConfig);
        }

        /// <summary>
        /// The current user's settings.
        /// </summary>
        public static UserConfigModel GetConfig()
        {
            return GlobalUser.userConfig;
        }

        /// <summary>
        /// Sets the named properties from page values (bool from true/1, enums by name or
        /// number, numbers from any number), skipping unknown names and values that do not
        /// convert, and saves. False when a value was skipped or the save failed.
        /// </summary>
        public static bool UpdateConfig(Dictionary<string, object> dic)
        {
            bool allSet = true;
            foreach (KeyValuePair<string, object> item in dic)
            {
                allSet &= SetProperty(GlobalUser.userConfig, item.Key, item.Value);
            }
            return SaveConfig() && allSet;
        }

        /// <summary>
        /// The saved settings of a user, or the defaults.
        /// </summary>
        internal static UserConfigModel Load(int userId)
        {
            return DataFile.Read<UserConfigModel>(DataFile.UserFile(userId, FileName)) ?? new UserConfigModel();
        }

        /// <summary>
        /// Sets a public property of model by name from a page value; false when there is no
        /// such property or the value does not convert.
        /// </summary>
        internal static bool SetProperty(object model, string name, object value)
        {
            PropertyInfo property = model.GetType().GetProperty(name);
            if (property == null || !property.CanWrite)
            {
                return false;
            }
            Type type = property.PropertyType;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            try
            {
                object converted;
                if (type == typeof(bool))
                {
                    converted = text.ToLower() == "true" || text == "1";
                }
                else if (type.IsEnum)
                {
                    converted = Enum.Parse(type, text);
                }
                else if (type == typeof(string))
                {
                    converted = value == null ? null : text;
                }
                else
                {
                    converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                property.SetValue(model, converted, null);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
            {
                return false;
            }
        }
    }
}
