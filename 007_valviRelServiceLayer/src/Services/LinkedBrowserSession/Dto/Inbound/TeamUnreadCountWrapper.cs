/*
 * Immutable pair of a team id and its unread count, carried in ChangeUnreadCountRequest.Teams.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound
{
    public class TeamUnreadCountWrapper
    {
        public TeamUnreadCountWrapper(string id, int count)
        {
            Id = id;
            Count = count;
        }

        public string Id { get; }
        public int Count { get; }
    }
}
