/*
 * Adds user and organisation identifiers under fixed PascalCase keys. Each method takes a
 * withContext flag: false stores the value as a contextless property with its raw key, and true
 * stores it as a contextual property that gets the context prefix on read. The int-based overloads
 * convert the number to a string and delegate to the string overloads, so every value is stored as
 * text. The organisation-details methods chain the id and name methods with the same flag.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public static class AnalyticsPropertiesAppInsightsExtensions
    {
        /// <summary>
        /// The id is stored as its decimal string, so 42 becomes "42".
        /// </summary>
        public static AnalyticsProperties AddAppInsightsUserId(
            this AnalyticsProperties currentProperties, int applicationUserId, bool withContext = false) =>
            AddAppInsightsUserId(currentProperties, applicationUserId.ToString(), withContext);

        public static AnalyticsProperties AddAppInsightsUserId(
            this AnalyticsProperties currentProperties, string applicationUserId, bool withContext = false) =>
            withContext
                ? currentProperties.AddProperty("UserId", applicationUserId)
                : currentProperties.AddContextlessProperty("UserId", applicationUserId);

        public static AnalyticsProperties AddAppInsightsApplicationUserId(
            this AnalyticsProperties currentProperties, string applicationUserId, bool withContext = false) =>
            withContext
                ? currentProperties.AddProperty("ApplicationUserId", applicationUserId)
                : currentProperties.AddContextlessProperty("ApplicationUserId", applicationUserId);

        /// <summary>
        /// Nullable&lt;int&gt;.ToString() gives an empty string when there is no value, so a null
        /// id is stored as "" rather than null.
        /// </summary>
        public static AnalyticsProperties AddAppInsightsOrganisationId(
            this AnalyticsProperties currentProperties, int? organisationId, bool withContext = false) =>
            AddAppInsightsOrganisationId(currentProperties, organisationId.ToString(), withContext);

        public static AnalyticsProperties AddAppInsightsOrganisationId(
            this AnalyticsProperties currentProperties, string organisationId, bool withContext = false) =>
            withContext
                ? currentProperties.AddProperty("CurrentOrganisationId", organisationId)
                : currentProperties.AddContextlessProperty("CurrentOrganisationId", organisationId);

        public static AnalyticsProperties AddAppInsightsOrganisationName(
            this AnalyticsProperties currentProperties, string organisationName, bool withContext = false) =>
            withContext
                ? currentProperties.AddProperty("CurrentOrganisationName", organisationName)
                : currentProperties.AddContextlessProperty("CurrentOrganisationName", organisationName);

        /// <summary>
        /// Both keys go into the same set, contextual or contextless, chosen by withContext. Adding
        /// either key again with a different value throws.
        /// </summary>
        public static AnalyticsProperties AddAppInsightsOrganisationDetails(
            this AnalyticsProperties currentProperties, string organisationId,
            string organisationName, bool withContext = false) =>
            currentProperties.AddAppInsightsOrganisationId(organisationId, withContext)
                .AddAppInsightsOrganisationName(organisationName, withContext);

        /// <summary>
        /// The int converts implicitly to int?, so this goes through the nullable-id overload.
        /// </summary>
        public static AnalyticsProperties AddAppInsightsOrganisationDetails(
            this AnalyticsProperties currentProperties, int organisationId,
            string organisationName, bool withContext = false) =>
            currentProperties.AddAppInsightsOrganisationId(organisationId, withContext)
                .AddAppInsightsOrganisationName(organisationName, withContext);
    }
}
