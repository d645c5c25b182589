// Stand-in for the web servers the client calls: the accounts (data/users.json) and the login
// tokens issued to them (kept in store/tokens.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// Checks passwords, issues tokens and tells the user of a token.
    /// </summary>
    public class Accounts
    {
        private readonly string usersFile;
        private readonly string tokensFile;
        private readonly Dictionary<string, int> tokens;

        /// <summary>
        /// The accounts of a data folder, with the tokens issued earlier.
        /// </summary>
        public Accounts(string dataDir)
        {
            usersFile = Path.Combine(dataDir, "users.json");
            tokensFile = Path.Combine(dataDir, "store", "tokens.json");
            tokens = File.Exists(tokensFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(tokensFile))
                : new Dictionary<string, int>();
        }

        /// <summary>
        /// The account with this id, null when there is none.
        /// </summary>
        public JObject Find(int userId)
        {
            return Users().FirstOrDefault(u => (int)u["UserID"] == userId);
        }

        /// <summary>
        /// The account whose user name, account number, phone or e-mail is
        /// <paramref name="loginName"/> and whose password matches; null otherwise. A new token is
        /// issued and remembered.
        /// </summary>
        public JObject Login(string loginName, string password)
        {
            JObject user = Users().FirstOrDefault(u =>
                new[] { "UserName", "Mdt", "Phone", "Email" }.Any(f => string.Equals((string)u[f], loginName, StringComparison.OrdinalIgnoreCase))
                && (string)u["Password"] == password);
            if (user == null)
            {
                return null;
            }
            string token = Guid.NewGuid().ToString("N");
            lock (tokens)
            {
                tokens[token] = (int)user["UserID"];
                Directory.CreateDirectory(Path.GetDirectoryName(tokensFile));
                File.WriteAllText(tokensFile, JsonConvert.SerializeObject(tokens, Formatting.Indented));
            }
            return Profile(user, token);
        }

        /// <summary>
        /// The user a token was issued to; 0 when none or unknown.
        /// </summary>
        public int UserOf(string token)
        {
            int userId;
            lock (tokens)
            {
                return token != null && tokens.TryGetValue(token, out userId) ? userId : 0;
            }
        }

        /// <summary>
        /// The user object the client reads: the account without its password, with the token.
        /// </summary>
        public static JObject Profile(JObject user, string token)
        {
            JObject profile = (JObject)user.DeepClone();
            profile.Remove("Password");
            profile["Token"] = token;
            return profile;
        }

        private IEnumerable<JObject> Users()
        {
            return JArray.Parse(File.ReadAllText(usersFile)).Cast<JObject>();
        }
    }
}
