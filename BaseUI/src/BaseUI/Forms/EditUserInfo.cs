/*
 * Shows a single browser-hosted window for editing the signed-in user's profile and applies what
 * its page sends back. The private constructor, the static frm field and ShowInstance keep at most
 * one window alive, and FormClosing clears the field so the next call builds a fresh one. The page
 * calls the registered SaveUserInfo function. Its handler checks the user id against the logged-in
 * user, copies changed fields onto GlobalUser.UserInfo and the stored login record, then calls
 * GlobalDelegate.Instance.UpdateUserInfo.
 */
using System.Data;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using BaseData;
using BaseUI;
using NetDimension.NanUI;
using FSLib.IPMessager.Entity;
using evtafen;
using BaseControl;
using BaseLanChat;
using System.Text.RegularExpressions;
using FSLib.IPMessager;

namespace BaseUI.Forms
{
    /// <summary>
    /// 编辑个人信息
    /// </summary>
    public partial class EditUserInfo : FrmNoResize
    {
        /// <summary>
        /// 编辑个人详细资料
        /// </summary>
        static EditUserInfo frm = null;
        private EditUserInfo(string url, int width, int height)
        : base(url,width,height)
        {
            InitializeComponent();
            // Clearing the static reference on close lets ShowInstance build a new window instead
            // of showing a closed one.
            this.FormClosing += (s, e) => { frm = null; };
            this.GlobalObject.AddFunction("SaveUserInfo").Execute += EditUserInfo_Execute;
        }

        /// <summary>
        /// 保存信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void EditUserInfo_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            // Page arguments are read by position: 0 is the user id, 1 the real name, 3 the user
            // name and 4 the signature. Only an id equal to the logged-in user's leads to any
            // change.
            int UserID = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[0]), 0);
            if (UserID == GlobalUser.logUserModel.UserID)
            {
                string RealName = NanUIHelper.GetValue(e.Arguments[1]).ToString();            
                string UserName = NanUIHelper.GetValue(e.Arguments[3]).ToString();
                string Signature = NanUIHelper.GetValue(e.Arguments[4]).ToString();
                LoginUserModel model = LoginUser.GetLoggUser(UserID);

                // Each field is written, and for real name stored through LoginUser, only when it
                // differs from the value already held in GlobalUser.UserInfo.
                if (GlobalUser.UserInfo.RealName != RealName)
                {
                    GlobalUser.UserInfo.RealName = RealName;
                    LoginUser.UpdateLogUser(model.UserID, "RealName", GlobalUser.UserInfo.RealName);
                }
                if (GlobalUser.UserInfo.UserName != UserName)
                {
                    GlobalUser.UserInfo.UserName = UserName;
                    // The stored login name is replaced by the new user name only when IsUserName
                    // accepts the current login name. A phone-number, sub-account, user-id or
                    // e-mail login name is left as it is.
                    if (IsUserName(model.LoginName))
                    {
                        LoginUser.UpdateLogUser(model.UserID, "LoginName", GlobalUser.UserInfo.UserName);
                    }
                }
                if (GlobalUser.UserInfo.Signature != Signature)
                {
                    GlobalUser.UserInfo.Signature = Signature;
                }
                GlobalDelegate.Instance.UpdateUserInfo();
            }
        }

        /// <summary>
        /// 判断是否为用户名
        /// </summary>
        /// <returns></returns>
        public bool IsUserName(string loginName)
        {
            // Returns true only when loginName matches none of the four patterns. Example:
            // "alice_01" matches none and gives true. "abc@12345" matches the sub-account pattern
            // and "123456" the user-id pattern, so both give false.
            bool ret = false;
            //手机格式
            if (!Regex.IsMatch(loginName, @"^\d{11,}$")//手机
           && !Regex.IsMatch(loginName, @"^[A-Za-z_\-0-9A-Za-z]*[@]{1}\d{5,10}$")//子账号
           && !Regex.IsMatch(loginName, @"^\d{5,10}$")//用户ID
           && !Regex.IsMatch(loginName, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$"))//邮箱
            {
                ret = true;
            }
            return ret;
        }


        public static void ShowInstance(string url, int width, int height, bool iscanclose)
        {
            // iscanclose is applied only when the window is first created; a later call reuses the
            // existing window with its earlier setting.
            if (frm == null)
            {
                frm = new EditUserInfo(url, width, height);
                frm.IsCanClose = iscanclose;
            }
            BaseData.SingleForm.ShowActive(frm);
        }
    }
}
