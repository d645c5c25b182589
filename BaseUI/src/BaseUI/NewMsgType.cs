/*
 * Declares the kinds of incoming messages and the codes for group events and group-operation
 * callbacks. Apart from GroupNoticeType.None, members take sequential values starting at zero.
 */
namespace BaseUI
{
    public enum NewMsgType
    {
        /// <summary>
        /// 普通消息
        /// </summary>
        NormalMsg,
        /// <summary>
        /// 消息回执
        /// </summary>
        MsgFeedBack,
        /// <summary>
        /// 群操作回调
        /// </summary>
        GroupMsgCallBack,
        /// <summary>
        /// 群操作通知
        /// </summary>
        GroupNotice
    }

    public enum GroupNoticeType
    {
        /// <summary>
        /// None is pinned to -1 so that real notices start at 0. ApplyJoin is 0, JoinGroup is 2 and
        /// ChangeMemberRole is 10.
        /// </summary>
        None = -1,
        ApplyJoin, InviteJoin, JoinGroup, DismissGroup, QuitGroup, RemoveMember, ReplyApplyJoin, ReplyInviteJoin, ChangeGroup, ChangeMemberInfo, ChangeMemberRole
    }

    public enum GroupCallBackMsgType
    {
        CreateGroup, DeleteGroup, JoinGroup, InviteGroup, DeleteMember, QuitGroup, ForbidSpeak, SetRole, ReplyRequestJoin, ReplyInviteJoin
    }
}
