/*
 * Receives push callbacks from the CYDEVEXCall messaging layer and turns them into updates for the
 * main window. One instance, created in the static constructor, is registered by InitializeCYDEVEX
 * as the login and instant-message callback target, after the proxy is set; LoginCYDEVEX then
 * starts the connection. Incoming text messages, send failures and group notices are repackaged
 * and raised through NewMsgEvent, while operate notices and withdraw results are pushed directly
 * into the page's JavaScript. Connection callbacks keep GlobalUser.IsOnline, the main form's
 * online indicator and the LAN client in step, and connection errors are also raised through
 * ConnError.
 */
using BaseData;
using CYDEVEX;
using CYDEVEX.Model;
using CYDEVEXDemo_CSharp;
using evtafen;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace BaseUI
{
    /// <summary>
    /// 消息推送接收器,所有的消息推送响应处理都在此类中
    /// </summary>
    public class MessageHelper : IInstantMsgInterface, ILoginInterface, IGroupManagerMessageInterface
    {
        #region 静态属性/方法
        //界面未读取消息总数
        public static int NoReadMsgCount = 0;


        /// <summary>
        /// Holds the only instance; the private constructor below prevents any other, so every
        /// handler and event subscription goes through Instance.
        /// </summary>
        private static readonly MessageHelper msgHelper = null;

        private MessageHelper()
        {

        }

        /// <summary>
        /// Runs once, before the first use of any static member, so the operate-notice subscription
        /// exists as soon as Instance is first read, even before InitializeCYDEVEX is called.
        /// </summary>
        static MessageHelper()
        {

            msgHelper=new MessageHelper();

            CYDEVEXCall.instance.ReceiveOperateNoticeMessageEvent += Instance_ReceiveOperateNoticeMessageEvent;
        }

        /// <summary>
        /// Builds the same MsgModel shape as a text message but takes MsgId from userDataMsgId and
        /// also fills MsgType. The model is serialized to JSON, then JsonConvert.ToString with a
        /// single-quote delimiter wraps that JSON as an escaped single-quoted JavaScript string
        /// literal, so the page function receives a string that it must parse itself.
        /// </summary>
        private static void Instance_ReceiveOperateNoticeMessageEvent(ECMessage message)
        {
            var m = new MsgModel()
            {
                SendId = message.sender,
                ReceiveId = message.receiver,
                Date = AppUtility.ConvertStringToDateTime(message.dateCreated).ToString("yyyy-MM-dd HH:mm:ss"),
                MsgId = message.userDataMsgId,
                SessionType = message.sessionType,
                MsgContent = CYDEVEXCall.Utf8ByteToDefaultString(message.msgContent),
                UserData = CYDEVEXCall.Utf8ByteToDefaultString(message.userData),
                MsgType = (int)message.msgType,
            };

            (SingleForm.MainFrom as NetDimension.NanUI.Formium).ExecuteJavascript("onReceiveOperateNoticeMsg(" + JsonConvert.ToString(JsonConvert.SerializeObject(m), '\'') + ")");
        }

        /// <summary>
        /// The type argument selects the payload shape: NormalMsg carries a MsgModel, MsgFeedBack a
        /// List&lt;dynamic&gt; of message id, error text and receiver, and GroupNotice a JSON
        /// string together with the matching GroupNoticeType; other calls leave groupNoticeType at
        /// None.
        /// </summary>
        public delegate void MsgEventHandler(NewMsgType type, object msgModel, GroupNoticeType groupNoticeType = GroupNoticeType.None);
        public event MsgEventHandler NewMsgEvent;

        public static MessageHelper Instance
        {
            get
            {
                return msgHelper;
            }
        }
        #endregion

        #region 方法
        //设置代理
        public void SetProxy()
        {
            // Only a WorkStation client gets a proxy; StationAddress is read as "host:port", so
            // "host:8080" gives host "host" and port text "8080", which is passed to
            // MdConvert.ToInt32 with 0 as its second argument.
            SysConfigModel m = SysConfig.GetSysConfig();
            if (m.clientType == ClientType.WorkStation)
            {
                CYDEVEXCall.instance.SetProxy(0, m.StationAddress.Split(':')[0], MdConvert.ToInt32(m.StationAddress.Split(new char[] { ':' })[1], 0), "", "");
            }
        }

        //初始化CCPCall类
        public void InitializeCYDEVEX()
        {
            // Instance is this same object, since the constructor is private; the proxy is set
            // before the callback interfaces are attached.
            MessageHelper.Instance.SetProxy();
            CYDEVEXCall.instance.loginInterface = this;
            CYDEVEXCall.instance.instantmsgInterface = this;
        }

        //登录
        public string LoginCYDEVEX(bool IsReConn=false)
        {
            // The username must be set on configInfo before LoginCYDEVEX, because the login reads it
            // from there.
            CYDEVEXCall.instance.configInfo.username = GlobalUser.UserInfo.UserID.ToString();
            // IsReConn changes only the log text; the raw result string from the login call is
            // returned to the caller unchanged.
            string res = CYDEVEXCall.instance.LoginCYDEVEX();
            if(IsReConn)
                AppUtility.WriteLog("CYDEVEXLogin", "重新连接 " + res);
            else
                AppUtility.WriteLog("CYDEVEXLogin", "登录返回 " + res);

            return res;
        }

        /// <summary>
        /// Forwards the end of voice playback for a contact or group id to GlobalDelegate so the UI
        /// can stop its playing state.
        /// </summary>
        public void onFinishedPlaying(string VoipOrGroupid)
        {
            GlobalDelegate.Instance.StopPlayVoice(VoipOrGroupid);
        }

        /// <summary>
        /// Attachment messages and recording progress callbacks are accepted but not acted on here.
        /// </summary>
        public void onReceiveInstanceAttachMessage(ECMessage message)
        {
            
        }

        /// <summary>
        /// 接收消息回掉
        /// </summary>
        /// <param name="message"></param>
        public void onReceiveInstanceTextMessage(ECMessage message)
        {

            // dateCreated is converted to a DateTime and reformatted as "yyyy-MM-dd HH:mm:ss";
            // MsgType is not set, so it keeps the model's default value.
            var m = new MsgModel()
            {
                SendId = message.sender,
                ReceiveId = message.receiver,
                Date = AppUtility.ConvertStringToDateTime(message.dateCreated).ToString("yyyy-MM-dd HH:mm:ss"),
                MsgId = message.msgId,
                SessionType = message.sessionType,
                MsgContent = CYDEVEXCall.Utf8ByteToDefaultString(message.msgContent),
                UserData = CYDEVEXCall.Utf8ByteToDefaultString(message.userData)
            };

            NewMsgEvent?.Invoke(NewMsgType.NormalMsg, m);
        }

        public void onRecordingAmplitude(double amplitude, string VoipOrGroupid)
        {

        }

        public void onRecordingTimeOut(int ms, string VoipOrGroupid)
        {

        }

        public void onSendInstanceAttachMessage(int reason, ECMessage msg)
        {
            
        }

        public void onSendInstanceReportMessage(int reason, ECMessage message)
        {
            // An empty m means nothing is raised, so a successful send (reason 200) produces no
            // feedback event.
            string m = "";
            List<dynamic> dataList = new List<dynamic>();
            dataList.Add(message.msgId);
            // Either of these two codes yields the fixed muted-by-admin text instead of a
            // looked-up description.
            if (reason == 580010 || reason == 560073)
            {
                m = "你已经被管理员禁言！";
            }
            else if (200 != reason)
            {
                // For any other non-200 code the text from CCErrorCode is used; when it is blank
                // the generic click-to-resend text is used instead.
                m = string.IsNullOrWhiteSpace(CCErrorCode.ErrorDesc(reason.ToString()))
                    ? "发送消息失败，点击重发！"
                    : CCErrorCode.ErrorDesc(reason.ToString());
            }
            if (!string.IsNullOrWhiteSpace(m))
            {
                // Listeners receive the list in this order: message id, error text, receiver.
                dataList.Add(m);
                dataList.Add(message.receiver);
                NewMsgEvent?.Invoke(NewMsgType.MsgFeedBack, dataList);
            }
        }

        public void onWithDrawMessage(uint matchKey, int reason)
        {
            // The default failure text is always built; the JavaScript side receives 1 for reason
            // 200 and 0 otherwise, so the text only matters on failure. For example, reason 580033
            // sends flag 0 with the two-minute message.
            string m = "撤回消息失败";
            if (reason == 580033)
            {
                m = "撤回消息失败,只能撤回2分钟之内的消息";
            }
            (SingleForm.MainFrom as NetDimension.NanUI.Formium).ExecuteJavascript($"onWithDrawMsg({matchKey},{(reason == 200 ? 1 : 0)},'{m}')");
        }

        public void onConnected()
        {
            // The null-conditional call skips the LAN client when LanMessageHelper.Instance()
            // returns null; GlobalUser.IsOnline and the main form indicator are updated either
            // way.
            LanMessageHelper.Instance()?.ipmClient.Online();
            GlobalUser.IsOnline = true;
            (SingleForm.MainFrom as Main).SwitchOnlineState(1);
            AppUtility.WriteLog("CYDEVEXLogin", "登录成功");
        }

        public event EventHandler ConnError;

        /// <summary>
        /// Marks the user offline and takes the LAN client offline before deciding what text to
        /// report.
        /// </summary>
        public void onConnectError(ECConnectState reason)
        {
            GlobalUser.IsOnline = false;
            (SingleForm.MainFrom as Main).SwitchOnlineState(0);
            string res = "您的账号在其他地方已登录。";

            LanMessageHelper.Instance()?.ipmClient.OffLine();

            // For any state other than Replaced the text comes from CCErrorCode for reason.reason;
            // Replaced keeps the signed-in-elsewhere text and shows the kick-off dialog.
            if (reason.code != ECConnectStateCode.ECConnectStateError_Replaced)
            {
                res = CCErrorCode.ErrorDesc(reason.reason.ToString());
            }
            else
            {
                // The dialog is skipped while a debugger is attached; otherwise it is marshalled
                // onto the main form's UI thread with Invoke and shown modally, so this callback
                // waits until the dialog closes.
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    SingleForm.MainFrom.Invoke(new Action(() => {
                        new KickOffMessage().ShowDialog();
                    }));
                }
            }
            AppUtility.WriteLog("CYDEVEXLogin", "登录失败:" + reason.reason + " " + res);
            // The error text is passed as the sender argument, so subscribers read the message
            // from sender rather than from EventArgs.
            ConnError?.Invoke(res, EventArgs.Empty);
        }
        /// <summary>
        /// Voice files are cached in a per-user, per-time folder; path is joined to the file name
        /// by plain concatenation, so ReceiveAmrDir's result must already end with a directory
        /// separator. For file "a/b/123.amr" the local copy is path + "123.amr".
        /// </summary>
        public void PlayVoice(string time, string file, string msgid)
        {
            string path = DirManage.Instance.ReceiveAmrDir(GlobalUser.UserInfo.Mdt, time);
            FileInfo fi = new FileInfo(file);
            string local = path + fi.Name;
            // The download runs only when no local copy exists, so replaying a message uses the
            // cached file; the remote path is the original file argument, not the local name.
            if (!File.Exists(local))
            {
                // The remote path is URL-encoded into the query string.
                WebAPI.GetClient(30000, true).DownloadFile("http://api.example/api/v1/File/DownLoadFile?filePath=" + System.Web.HttpUtility.UrlEncode(file), local);
            }
            // Playback is handed to the call layer with the message id so that onFinishedPlaying
            // can later report which message finished.
            CYDEVEXCall.instance.playVoiceMsg(local, msgid);
        }
        #region 通知
        /// <summary>
        /// 群组通知-申请入群通知
        /// </summary>
        /// <param name="groupId">群Id</param>
        /// <param name="groupName">群名称</param>
        /// <param name="dateCreated">创建时间</param>
        /// <param name="proposer">邀请入群操作员id</param>
        /// <param name="declared">申请人发送的验证信息</param>
        public void onEventGroupNoticeApplyJoin(string groupId, string groupName, string dateCreated, string proposer, string declared)
        {
            // Each group notice handler serializes an anonymous object of its fields into a JSON
            // string and raises it with GroupNoticeType; the JSON property names match the
            // parameter names.
            dynamic m = new { groupId, groupName, dateCreated, proposer, declared };
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(m), GroupNoticeType.ApplyJoin);
        }

        /// <summary>
        /// 群组通知-回复申请入群通知（群主对入群申请的回复通知，只有申请者会收到）
        /// </summary>
        /// <param name="groupId">群Id</param>
        /// <param name="groupName">群名称</param>
        /// <param name="admin">群主id</param>
        /// <param name="member">申请入群成员Id</param>
        /// <param name="confirm">确认状态，1 申请通过 2 拒绝</param>
        public void onEventGroupNoticeReplyApplyJoin(string groupId, string groupName, string admin, string member, int confirm)
        {
            // confirm is forwarded as the integer received: 1 means approved and 2 rejected, per
            // the parameter comments.
            dynamic m = new { groupId, groupName, admin, member, confirm };
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(m), GroupNoticeType.ReplyApplyJoin);
        }

        /// <summary>
        /// 群组通知-邀请入群通知
        /// </summary>
        /// <param name="groupId">群Id</param>
        /// <param name="groupName">群名称</param>
        /// <param name="admin">邀请入群操作员id</param>
        /// <param name="confirm">1 需要被邀请者确认 2 不需要确认</param>
        /// <param name="declared">邀请人发送的验证信息</param>
        public void onEventGroupNoticeInviteJoin(string groupId, string groupName, string admin, int confirm, string declared)
        {
            // Listeners get groupId, groupName, admin and declared; the confirm value is not part
            // of this payload.
            dynamic m = new { groupId, groupName, admin, declared };
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(m), GroupNoticeType.InviteJoin);
        }

        /// <summary>
        /// 群组通知-踢出群组/群解散通知
        /// </summary>
        /// <param name="groupId">群Id</param>
        /// <param name="groupName">群名称</param>
        /// <param name="who">被移除成员</param>
        /// <param name="dateCreated">移除时间</param>
        public void onEventGroupNoticeRemoveMember(string groupId, string groupName, string who, string dateCreated)
        {
            // who identifies the removed member; the notice type is RemoveMember whether or not
            // the listener treats it as a dismissal.
            dynamic m = new { groupId, groupName, who, dateCreated };
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(m), GroupNoticeType.RemoveMember);
        }

        /// <summary>
        /// 群组通知-退出群组通知（群主会接收到成员退群通知）
        /// </summary>
        /// <param name="groupId">群Id</param>
        /// <param name="groupName">群名称</param>
        /// <param name="member">退群申请人ID</param>
        public void onEventGroupNoticeQuitGroup(string groupId, string groupName, string member)
        {
            dynamic m = new { groupId, groupName, member };
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(m), GroupNoticeType.QuitGroup);
        }

        /// <summary>
        /// 群组通知-群主解散群
        /// </summary>
        /// <param name="groupId">群Id</param>
        /// <param name="groupName">群名称</param>
        public void onEventGroupNoticeDismissGroup(string groupId, string groupName)
        {
            dynamic m = new { groupId, groupName };
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(m), GroupNoticeType.DismissGroup);
        }

        /// <summary>
        /// 群组通知-新成员加入群
        /// </summary>
        /// <param name="groupId">群Id</param>
        /// <param name="groupName">群名称</param>
        /// <param name="dateCreated">创建时间</param>
        /// <param name="proposer">申请入群操作员</param>
        /// <param name="declared">加入审批时申请者验证信息，不需要审批时该字段为空</param>
        public void onEventGroupNoticeJoinedGroup(string groupId, string groupName, string dateCreated, string proposer, string declared)
        {
            // The payload carries groupId, groupName, dateCreated and proposer; declared is not
            // serialized.
            dynamic m = new { groupId, groupName, dateCreated, proposer };
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(m), GroupNoticeType.JoinGroup);
        }

        /// <summary>
        /// 群组通知-群授权通知
        /// </summary>
        /// <param name="dateCreated">修改操作时间</param>
        /// <param name="groupId">群Id</param>
        /// <param name="groupName">群名称</param>
        /// <param name="member">属性修改成员</param>
        /// <param name="nickname">成员群昵称</param>
        /// <param name="role">普通成员 1 群主管理员 2 普通管理员</param>
        /// <param name="sender">操作者</param>
        public void onEventGroupNoticeChangeMemberRole(string dateCreated, string groupId, string groupName, string member, string nickname, int role, string sender)
        {
            // role is passed through as the integer received; nickname is not part of the payload.
            dynamic m = new { groupId, groupName, dateCreated, sender, member, role };
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(m), GroupNoticeType.ChangeMemberRole);
        }

        /// <summary>
        /// 群组通知-修改群属性通知
        /// </summary>
        /// <param name="groupId">群Id</param>
        /// <param name="groupName">群名称</param>
        /// <param name="dateCreated">修改操作时间</param>
        /// <param name="member">属性修改成员</param>
        /// <param name="changeinfo"></param>
        public void onEventGroupNoticeChangeGroup(string groupId, string groupName, string dateCreated, string member, string changeinfo)
        {
            // The payload carries groupId, groupName, dateCreated and member; changeinfo is not
            // serialized.
            dynamic m = new { groupId, groupName, dateCreated, member };
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(m), GroupNoticeType.ChangeGroup);
        }

        /// <summary>
        /// 群组通知-回复邀请入群通知
        /// </summary>
        /// <param name="groupId">群Id</param>
        /// <param name="groupName">群名称</param>
        /// <param name="dateCreated">创建时间</param>
        /// <param name="member">被邀请成员</param>
        /// <param name="admin">邀请入群操作员id</param>
        /// <param name="nickname">被邀请成员昵称</param>
        public void onEventGroupNoticeReplyInviteJoin(string groupId, string groupName, string dateCreated, string member, string admin, string nickname)
        {
            // The payload carries groupId, groupName, dateCreated, member and admin; nickname is
            // not serialized.
            dynamic m = new { groupId, groupName, dateCreated, member, admin };
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(m), GroupNoticeType.ReplyInviteJoin);
        }
        #endregion


        #region 群组
        /// <summary>
        /// Result callbacks for group operations receive a reason code but take no action in this
        /// class; group changes reach listeners here only through the notice handlers above.
        /// </summary>
        public void onCreateGroup(int reason, string groupId, ECGroupDetailInfo groupDetail)
        {
            
        }

        public void onModifyGroup(int reason, string groupId, ECModifyGroupInfo group)
        {
           
        }

        public void onDeleteGroup(int reason, string groupId)
        {
            
        }

        public void onSearchPublicGroups(int reason, List<ECGroupSearchInfo> groups)
        {
            
        }

        public void onSearchPublicGroupPaging(int reason, int count, int pageNo, List<ECGroupSearchInfo> groups)
        {
            
        }

        public void onQueryGroupDetail(int reason, ECGroupDetailInfo group)
        {
            
        }

        public void onJoinGroup(int reason, string groupId)
        {
            
        }

        public void onInviteJoinGroup(int reason, string groupId, string[] members, int confirm)
        {

        }

        public void onDeleteGroupMember(int reason, string groupId, string member)
        {
        }

        public void onQuitGroup(int reason, string groupId)
        {

        }

        public void onQueryGroupMember(int reason, string groupId, List<ECGroupMember> members)
        {
            
        }

        public void onQueryOwnGroup(int reason, List<ECGroupSimpleInfo> groups)
        {
                   
        }

        public void onForbidSpeak(int reason, string groupId, string member, int isBan)
        {
           
        }

        public void onReplyRequestJoinGroup(int reason, string groupId, string member, int confirm)
        {
            
        }

        public void onReplyInviteJoinGroup(int reason, string groupId, int confirm, string member)
        {
           
        }

        public void onQueryGroupMemberCard(int reason, ECGroupMemberCard memberCard)
        {           
        }

        public void onModifyGroupMemberCard(int reason, string groupId, ECGroupMemberCard memberCard)
        {
            
        }

        public void onSetGroupMemberRole(int reason)
        {
            
        }
        #endregion
        #endregion


    }
}
