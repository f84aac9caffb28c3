/*
 * Adds identifiers under fixed camelCase keys, each as a contextless property, so no context
 * prefix is applied. A null argument is still added, under its key, with a null value. Adding the
 * same key again with a different value throws, as with any contextless property.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics
{
    public static class AnalyticsPropertiesRudderStackExtensions
    {
        public static AnalyticsProperties AddRudderStackUserId(
            this AnalyticsProperties currentProperties, string? applicationUserId) =>
            currentProperties.AddContextlessProperty("userId", applicationUserId);

        public static AnalyticsProperties AddRudderStackUserOrganisationId(
            this AnalyticsProperties currentProperties, int? organisationId) =>
            currentProperties.AddContextlessProperty("userOrganisationId", organisationId);

        public static AnalyticsProperties AddRudderStackOrganisationNationalCode(
            this AnalyticsProperties currentProperties, string? organisationNationalCode) =>
            currentProperties.AddContextlessProperty("organisationNationalCode", organisationNationalCode);

        /// <summary>
        /// The Guid is stored as a boxed Guid and is converted to its default string form on read.
        /// </summary>
        public static AnalyticsProperties AddRudderStackAnonymousPatientId(
            this AnalyticsProperties currentProperties, Guid? patientId) =>
            currentProperties.AddContextlessProperty("anonymousPatientId", patientId);
    }
}
