/*
 * What differs between the social networks for an account: the pages the browser opens to log
 * in, to read the groups and pages and to post on the wall (null where the network has no such
 * destination), how a group's member count is read, and how a post's text is adapted.
 */
namespace MassPlanner.Domain.AccountEp
{
    public interface IAccountEp
    {
        string LoginUrl { get; }

        string GroupSyncUrl { get; }

        string PagesSyncUrl { get; }

        string WallLink { get; }

        int GetGroupMemberFromText(string membersText);

        string FilterPostText(string text, bool hasImage);
    }
}
