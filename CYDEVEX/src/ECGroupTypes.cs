namespace CYDEVEXDemo_CSharp
{
    /// <summary>A group's details (group callbacks; the service has no groups).</summary>
    public class ECGroupDetailInfo
    {
    }

    /// <summary>Changed group properties (group callbacks).</summary>
    public class ECModifyGroupInfo
    {
    }

    /// <summary>A public group found by a search (group callbacks).</summary>
    public class ECGroupSearchInfo
    {
    }

    /// <summary>A member of a group (group callbacks).</summary>
    public class ECGroupMember
    {
    }

    /// <summary>A group the user belongs to (group callbacks).</summary>
    public class ECGroupSimpleInfo
    {
    }

    /// <summary>A member's card in a group (group callbacks).</summary>
    public class ECGroupMemberCard
    {
    }
}
