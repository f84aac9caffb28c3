/*
 * Holds the property keys that analytics events attach, as constants so that every caller spells
 * each key the same way. The nested AppInsights and RudderStack classes keep their keys separate
 * from the general keys at the top level.
 */
namespace Valvirel.Library.Extensions.Analytics;

public static class SharedAnalyticsProperties
{
    public const string ConversationId = "conversationId";

    public const string ConversationType = "conversationType";

    public const string EventVersion = "eventVersion";

    public const string EventUserType = "eventUserType";

    /// <summary>
    /// The key string is "userIsLoggedIn", whose word order differs from the constant name.
    /// </summary>
    public const string IsUserLoggedIn = "userIsLoggedIn";

    public const string UserOrganisationRole = "userOrganisationRole";

    public const string UserMedicalRecordRole = "userMedicalRecordRole";

    public const string UserSelectedHealthcareRole = "userSelectedHealthcareRole";

    public const string ValvirelMessageId = "messageUuid";

    public static class AppInsights
    {
        public const string ApplicationUserId = nameof(ApplicationUserId);

        public const string UserAuthenticatedId = "user_AuthenticatedId";

        public const string UserId = nameof(UserId);

        public const string CurrentOrganisationId = nameof(CurrentOrganisationId);

        public const string CurrentOrganisationName = nameof(CurrentOrganisationName);
    }

    /// <summary>
    /// RudderStack.UserId is "userId" while AppInsights.UserId is "UserId"; the two differ only in
    /// case, so comparing keys without regard to case would merge them.
    /// </summary>
    public static class RudderStack
    {
        public const string UserOrganisationId = "userOrganisationId";

        public const string OrganisationNationalCode = "organisationNationalCode";

        public const string UserId = "userId";

        public const string AnonymousPatientId = "anonymousPatientId";
    }
}
