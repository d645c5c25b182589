using System;
using System.Collections.Generic;
using System.Text;
using CYDEVEXDemo_CSharp;
using IMSdk;

namespace CYDEVEX
{
    /// <summary>
    /// The app's way to the IM service: logs the current user in, sends, withdraws and reads
    /// messages, plays voice messages, and hands what the service reports to the registered
    /// callback interfaces (on the IM client's threads).
    /// </summary>
    public class CYDEVEXCall
    {
        /// <summary>
        /// The one instance.
        /// </summary>
        public static readonly CYDEVEXCall instance = new CYDEVEXCall();

        /// <summary>
        /// Messages the service kept while the user was offline, delivered at the next login; the
        /// receiver of the message callback takes each one out as it shows it.
        /// </summary>
        public static List<ECMessage> listOfflineMsg = new List<ECMessage>();

        /// <summary>
        /// The login settings; the user name is set before each login.
        /// </summary>
        public AccountConfigInfo configInfo = new AccountConfigInfo();

        /// <summary>
        /// Receives the connection state.
        /// </summary>
        public ILoginInterface loginInterface;

        /// <summary>
        /// Receives messages and the results of sending, withdrawing and voice playing.
        /// </summary>
        public IInstantMsgInterface instantmsgInterface;

        /// <summary>
        /// A notice about an earlier message arrived (read by its receiver, withdrawn by its sender).
        /// </summary>
        public event Action<ECMessage> ReceiveOperateNoticeMessageEvent;

        private readonly ImClient client = new ImClient();

        private CYDEVEXCall()
        {
            client.StateChanged += Client_StateChanged;
            client.MessageReceived += Client_MessageReceived;
            client.SendReport += (reason, m) => instantmsgInterface?.onSendInstanceReportMessage(reason, ToECMessage(m));
            client.WithDrawReport += (key, reason) => instantmsgInterface?.onWithDrawMessage(key, reason);
            client.PlayFinished += id => instantmsgInterface?.onFinishedPlaying(id);
        }

        /// <summary>
        /// Sends the IM traffic through a proxy (type 0 = HTTP; an empty host: direct again).
        /// </summary>
        public int SetProxy(int type, string host, int port, string user, string pwd)
        {
            return client.SetProxy(type, host, port, user, pwd);
        }

        /// <summary>
        /// Logs configInfo's user in; returns the request's code ("0" = sent), the result comes
        /// through loginInterface.
        /// </summary>
        public string LoginCYDEVEX()
        {
            return client.Login(configInfo.appKey, configInfo.appToken, configInfo.username, (int)configInfo.authType, configInfo.password).ToString();
        }

        /// <summary>
        /// Logs out (waits until the service is told).
        /// </summary>
        public void LogOutCYDEVEX()
        {
            client.Logout();
        }

        /// <summary>
        /// Sends a text with the message state as its extra data; time gets the new message's id
        /// (it starts with the send time). False when not logged in. The service's answer comes
        /// through onSendInstanceReportMessage.
        /// </summary>
        public bool sendInstanceTextMessage(string toAccId, string text, string msgState, ref string time)
        {
            int result = client.SendText(toAccId, Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(msgState), out string msgId);
            time = msgId;
            return result == 0;
        }

        /// <summary>
        /// Withdraws a sent message (0 = asked); the answer comes through onWithDrawMessage with matchKey.
        /// </summary>
        public int WithDrawMessage(string msgId, out uint matchKey)
        {
            return client.WithDraw(msgId, out matchKey);
        }

        /// <summary>
        /// Tells the sender that a received message was read (0 = asked).
        /// </summary>
        public int SetMessageRead(string msgId)
        {
            return client.ReadMessage(msgId);
        }

        /// <summary>
        /// Plays a voice file; onFinishedPlaying(msgId) follows when it ends.
        /// </summary>
        public void playVoiceMsg(string file, string msgId)
        {
            client.PlayVoice(file, msgId);
        }

        /// <summary>
        /// Stops the voice file playing, if any.
        /// </summary>
        public void stopVoiceMsg()
        {
            client.StopVoice();
        }

        /// <summary>
        /// The text of the service's UTF-8 bytes ("" for none).
        /// </summary>
        public static string Utf8ByteToDefaultString(byte[] bytes)
        {
            return bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        }

        private void Client_StateChanged(ImConnectState state, int reason)
        {
            if (state == ImConnectState.Connected)
            {
                loginInterface?.onConnected();
            }
            else
            {
                ECConnectStateCode code = state == ImConnectState.Replaced ? ECConnectStateCode.ECConnectStateError_Replaced : ECConnectStateCode.ECConnectStateError_Failed;
                loginInterface?.onConnectError(new ECConnectState { code = code, reason = reason });
            }
        }

        private void Client_MessageReceived(ImMessage m)
        {
            ECMessage msg = ToECMessage(m);
            if (msg.msgType != ECMessageType.MessageType_Text)
            {
                ReceiveOperateNoticeMessageEvent?.Invoke(msg);
                return;
            }
            if (m.Offline) listOfflineMsg.Add(msg);
            instantmsgInterface?.onReceiveInstanceTextMessage(msg);
        }

        private static ECMessage ToECMessage(ImMessage m)
        {
            return new ECMessage
            {
                sender = m.Sender,
                receiver = m.Receiver,
                dateCreated = m.DateCreated,
                msgId = m.MsgId,
                userDataMsgId = m.RefMsgId,
                sessionType = m.SessionType,
                msgType = (ECMessageType)m.Type,
                msgContent = m.Content,
                userData = m.UserData
            };
        }
    }
}
