/*
 * Checks BaseData's per-user settings, login records, file records and window registry against the
 * real evtafen data folder. Each storage test runs inside a DataFolder, created before anything is
 * touched; it notes the folder, the settings and the current user and restores them when disposed.
 * Two test IDs let a test switch users, to show that settings are kept per user. The
 * window-registry test touches no files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BaseData;
using Xunit;

namespace Tests
{
    /// <summary>
    /// BaseData's user settings and records kept in the data folder, and the window registry. Each
    /// test leaves the data folder, the settings and the current user as it found them.
    /// </summary>
    public class BaseDataStoreTests
    {
        const int TestUser = 990001, OtherUser = 990002;

        /// <summary>
        /// Notes what is in the data folder and the settings; on Dispose makes the earlier user
        /// current again, puts the settings back, removes what was added and puts the top-level
        /// files back.
        /// </summary>
        sealed class DataFolder : IDisposable
        {
            static readonly string Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "evtafen");
            /// <summary>
            /// Every path at any depth, plus the root itself, so Dispose also removes a root that
            /// the test created.
            /// </summary>
            readonly HashSet<string> before = new HashSet<string>(Entries());
            /// <summary>
            /// Only the top-level files are copied, and only these are written back on Dispose.
            /// </summary>
            readonly Dictionary<string, byte[]> files = Directory.Exists(Dir) ? Directory.GetFiles(Dir).ToDictionary(f => f, File.ReadAllBytes) : new Dictionary<string, byte[]>();
            /// <summary>
            /// Taken at construction, before the test switches users.
            /// </summary>
            readonly UserModel user = GlobalUser.UserInfo;
            readonly Saved settings = new Saved();

            static IEnumerable<string> Entries()
            {
                return Directory.Exists(Dir) ? Directory.GetFileSystemEntries(Dir, "*", SearchOption.AllDirectories).Concat(new[] { Dir }) : new string[0];
            }

            public void Dispose()
            {
                // The earlier user is restored only if one was current.
                if (user != null) GlobalUser.InitializeGlobalUser(user);
                settings.Dispose();
                // Longest paths come first, so entries inside a new folder go before the folder;
                // the Exists checks skip entries already deleted along with a parent.
                foreach (string entry in Entries().Where(e => !before.Contains(e)).OrderByDescending(e => e.Length))
                {
                    if (Directory.Exists(entry)) Directory.Delete(entry, true);
                    else if (File.Exists(entry)) File.Delete(entry);
                }
                // Puts back the saved bytes of every top-level file, undoing changes the test made
                // to them.
                foreach (var file in files) File.WriteAllBytes(file.Key, file.Value);
            }
        }

        [Fact]
        public void UserConfigRoundTripsThroughItsFile()
        {
            using (new DataFolder())
            {
                // Each InitializeGlobalUser loads that user's config, so the values set below
                // belong to TestUser alone.
                GlobalUser.InitializeGlobalUser(new UserModel { UserID = TestUser, Mdt = "t1" });
                GlobalUser.userConfig.ModelPath = "models";
                GlobalUser.userConfig.Exittype = ExitType.exit;
                GlobalUser.userConfig.LoginPassword = "typed";
                Assert.True(UserConfig.SaveConfig());
                // Set after SaveConfig, yet it comes back for TestUser below, so this setter
                // stores the value itself.
                UserConfig.LoginPassword = Encrypt.Encode("secret");

                GlobalUser.InitializeGlobalUser(new UserModel { UserID = OtherUser, Mdt = "t2" });
                // OtherUser has no saved config and gets defaults: MinSize and an empty remembered
                // password.
                Assert.Equal(ExitType.MinSize, GlobalUser.userConfig.Exittype);
                Assert.Equal("", UserConfig.LoginPassword);

                GlobalUser.InitializeGlobalUser(new UserModel { UserID = TestUser, Mdt = "t1" });
                Assert.Equal("models", UserConfig.GetConfig().ModelPath);
                Assert.Equal(ExitType.exit, GlobalUser.userConfig.Exittype);
                // The typed password stays in memory; the remembered one comes back decoded.
                Assert.Equal("", GlobalUser.userConfig.LoginPassword);
                Assert.Equal("secret", UserConfig.LoginPassword);
            }
        }

        [Fact]
        public void UpdateConfigConvertsPageValuesAndSaves()
        {
            using (new DataFolder())
            {
                GlobalUser.InitializeGlobalUser(new UserModel { UserID = TestUser, Mdt = "t1" });
                // Values arrive as a page sends them and are converted to each property's type: 1
                // and "true" become true, "exit" and 1.0 become enum values, and 2.0 becomes 2.
                bool ok = UserConfig.UpdateConfig(new Dictionary<string, object>
                {
                    { "EscShow", 1 }, { "TopMost", "true" }, { "Voice", 0 }, { "Shake", false },
                    { "Exittype", "exit" }, { "Createtype", 1.0 }, { "OpenNewTab", 2.0 }, { "ChatFontStyle", "SimSun,12" }
                });
                Assert.True(ok);
                // Reloaded to prove the converted values were saved.
                GlobalUser.InitializeGlobalUser(new UserModel { UserID = TestUser, Mdt = "t1" });
                UserConfigModel c = GlobalUser.userConfig;
                Assert.Equal(new object[] { true, true, false, false, ExitType.exit, CreateType.Step, 2, "SimSun,12" },
                    new object[] { c.EscShow, c.TopMost, c.Voice, c.Shake, c.Exittype, c.Createtype, c.OpenNewTab, c.ChatFontStyle });

                // Unknown names and values that do not convert are skipped; the rest is still set.
                Assert.False(UserConfig.UpdateConfig(new Dictionary<string, object> { { "Nothing", 1 }, { "Exittype", "bad" }, { "ResCompViewType", "3" } }));
                // Exittype keeps exit because "bad" is skipped, and "3" still becomes 3; the false
                // result only reports the skipped entries.
                Assert.Equal(ExitType.exit, GlobalUser.userConfig.Exittype);
                Assert.Equal(3, GlobalUser.userConfig.ResCompViewType);
            }
        }

        [Fact]
        public void LoginUserKeepsTheLatestFirstAndUpdatesColumns()
        {
            using (new DataFolder())
            {
                LoginUser.AddLoggUser(new LoginUserModel { UserID = TestUser, LoginName = "a" });
                LoginUser.AddLoggUser(new LoginUserModel { UserID = OtherUser, LoginName = "b" });
                // Adding TestUser again moves it to the front, and it is still listed only once.
                LoginUser.AddLoggUser(new LoginUserModel { UserID = TestUser, LoginName = "a2" });
                List<LoginUserModel> list = LoginUser.GetLoggUserList();
                Assert.Equal(new[] { TestUser, OtherUser }, list.Take(2).Select(u => u.UserID));
                Assert.Equal(1, list.Count(u => u.UserID == TestUser));

                // Known column names update the record and return true; an unknown column, or a
                // user with no record, returns false.
                Assert.True(LoginUser.UpdateLogUser(OtherUser, "RememberPassword", 1));
                Assert.True(LoginUser.UpdateLogUser(OtherUser, "DataPath", @"D:\Docs\"));
                Assert.False(LoginUser.UpdateLogUser(OtherUser, "NoSuchColumn", 1));
                Assert.False(LoginUser.UpdateLogUser(12345678, "RealName", "x"));
                LoginUserModel other = LoginUser.GetLoggUser(OtherUser);
                Assert.True(other.RememberPassword);
                Assert.Equal(@"D:\Docs\", other.DataPath);

                // A user with a record gets it as the current login record.
                GlobalUser.InitializeGlobalUser(new UserModel { UserID = OtherUser, Mdt = "t2" });
                Assert.Equal(@"D:\Docs\", GlobalUser.logUserModel.DataPath);

                // After deletion, GetLoggUser gives null for that user.
                Assert.True(LoginUser.DelLoggUser(OtherUser));
                Assert.Null(LoginUser.GetLoggUser(OtherUser));
            }
        }

        [Fact]
        public void FileRecordMapsKeysToTheLatestPath()
        {
            using (new DataFolder())
            {
                // A new key each run, so no earlier record can match it.
                string key = "NW" + Guid.NewGuid().ToString("N");
                Assert.True(string.IsNullOrEmpty(FileRecord.GetRecord(key)));
                FileRecord.AddRecord(new FileRecordModel { FileGuid = key, FilePath = "/tmp/a.txt" });
                // A second path for the same key replaces the first.
                FileRecord.AddRecord(new FileRecordModel { FileGuid = key, FilePath = "/tmp/b.txt" });
                Assert.Equal("/tmp/b.txt", FileRecord.GetRecord(key));
            }
        }

        [Fact]
        public void SingleFormKnowsSpecialKeysAndForgetsClosedWindows()
        {
            // tool-add is a special key and comes back with its Key; chat is not special and gives
            // null.
            Assert.Equal("tool-add", SingleForm.IsSpecFrm("tool-add").Key);
            Assert.Null(SingleForm.IsSpecFrm("chat"));

            Form frm = Ui.Invoke(() => new Form());
            Assert.True(Ui.Invoke(() =>
            {
                // Visible shows that AddSingleFrm also shows the form it registers.
                SingleForm.AddSingleFrm("test-window", frm);
                return frm.Visible && SingleForm.IsOpened("test-window");
            }));
            // Only Close is called, so the registry forgets the window on its own.
            Ui.Invoke(() => frm.Close());
            Assert.False(Ui.Invoke(() => SingleForm.IsOpened("test-window")));
            Assert.False(SingleForm.dicForms.ContainsKey("test-window"));
        }
    }
}
