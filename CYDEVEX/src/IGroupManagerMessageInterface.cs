/*
 * Declares the callbacks an implementer receives for group work. The methods from onCreateGroup to
 * onSetGroupMemberRole each report the outcome of one request and take an int reason first. The
 * onEventGroupNotice methods report notices; they carry the group id and name but no reason.
 */
using System.Collections.Generic;

namespace CYDEVEXDemo_CSharp
{
    /// <summary>
    /// Receives the results of group operations and the group notices.
    /// </summary>
    public interface IGroupManagerMessageInterface
    {
        void onCreateGroup(int reason, string groupId, ECGroupDetailInfo groupDetail);
        void onModifyGroup(int reason, string groupId, ECModifyGroupInfo group);
        void onDeleteGroup(int reason, string groupId);
        void onSearchPublicGroups(int reason, List<ECGroupSearchInfo> groups);
        /// <summary>
        /// count and pageNo come before the groups of the page.
        /// </summary>
        void onSearchPublicGroupPaging(int reason, int count, int pageNo, List<ECGroupSearchInfo> groups);
        void onQueryGroupDetail(int reason, ECGroupDetailInfo group);
        void onJoinGroup(int reason, string groupId);
        /// <summary>
        /// confirm is an int rather than a bool, as in the other confirm parameters.
        /// </summary>
        void onInviteJoinGroup(int reason, string groupId, string[] members, int confirm);
        void onDeleteGroupMember(int reason, string groupId, string member);
        void onQuitGroup(int reason, string groupId);
        void onQueryGroupMember(int reason, string groupId, List<ECGroupMember> members);
        void onQueryOwnGroup(int reason, List<ECGroupSimpleInfo> groups);
        /// <summary>
        /// isBan is an int flag, not a bool.
        /// </summary>
        void onForbidSpeak(int reason, string groupId, string member, int isBan);
        void onReplyRequestJoinGroup(int reason, string groupId, string member, int confirm);
        /// <summary>
        /// The argument order differs from onReplyRequestJoinGroup: confirm comes before member
        /// here.
        /// </summary>
        void onReplyInviteJoinGroup(int reason, string groupId, int confirm, string member);
        void onQueryGroupMemberCard(int reason, ECGroupMemberCard memberCard);
        void onModifyGroupMemberCard(int reason, string groupId, ECGroupMemberCard memberCard);
        /// <summary>
        /// Carries only the reason, with no group or member to match it against.
        /// </summary>
        void onSetGroupMemberRole(int reason);

        void onEventGroupNoticeApplyJoin(string groupId, string groupName, string dateCreated, string proposer, string declared);
        void onEventGroupNoticeReplyApplyJoin(string groupId, string groupName, string admin, string member, int confirm);
        void onEventGroupNoticeInviteJoin(string groupId, string groupName, string admin, int confirm, string declared);
        void onEventGroupNoticeRemoveMember(string groupId, string groupName, string who, string dateCreated);
        void onEventGroupNoticeQuitGroup(string groupId, string groupName, string member);
        void onEventGroupNoticeDismissGroup(string groupId, string groupName);
        void onEventGroupNoticeJoinedGroup(string groupId, string groupName, string dateCreated, string proposer, string declared);
        /// <summary>
        /// Unlike the other notices, dateCreated comes first here, ahead of groupId.
        /// </summary>
        void onEventGroupNoticeChangeMemberRole(string dateCreated, string groupId, string groupName, string member, string nickname, int role, string sender);
        void onEventGroupNoticeChangeGroup(string groupId, string groupName, string dateCreated, string member, string changeinfo);
        void onEventGroupNoticeReplyInviteJoin(string groupId, string groupName, string dateCreated, string member, string admin, string nickname);
    }
}
