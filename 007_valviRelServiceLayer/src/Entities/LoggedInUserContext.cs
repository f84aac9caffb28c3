// ReSharper disable once CheckNamespace
namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Carries four strings for the signed-in user: an id and a user value for valviRel, and an id
    /// and a user value for the principal system. All four are set once and are read-only
    /// afterwards.
    /// </summary>
    public class LoggedInUserContext
    {
        public LoggedInUserContext(
            string valviRelId,
            string valviRelUser,
            string principalSystemId,
            string principalSystemUser)
        {
            ValviRelId = valviRelId;
            ValviRelUser = valviRelUser;
            PrincipalSystemId = principalSystemId;
            PrincipalSystemUser = principalSystemUser;
        }

        public string ValviRelId { get; }
        public string ValviRelUser { get; }
        public string PrincipalSystemId { get; }
        public string PrincipalSystemUser { get; }
    }
}
