using Valvirel.Library.Extensions.Extensions;
using System;
using System.Text;

namespace Valvirel.Library.Extensions.Analytics
{
    public static class AnalyticsHelpers
    {
        /// <summary>
        /// When the major part is blank, only the minor part is used, even if it is blank too.
        /// </summary>
        public static string BuildEventName(string eventNameMajor, string eventNameMinor) =>
            eventNameMajor.IsNullEmptyOrWhiteSpace()
                ? eventNameMinor.ToTitleCase()
                : eventNameMinor.IsNullEmptyOrWhiteSpace()
                    ? eventNameMajor.ToTitleCase()
                    : $"{eventNameMajor.ToTitleCase()} - {eventNameMinor.ToTitleCase()}";

        /// <summary>
        /// Produces a stable mapping from a number to a GUID. This can be important if attempting to group
        /// together events by tagging them with a GUID!
        ///
        /// The discriminator is padded on the left with zero characters up to 8 characters.
        /// Then, the first 8 characters of this padded string are transformed into their ASCII codes ‒ a byte array.
        /// The number is used as the first 32-bit component of the GUID, the two 16-bit components are zero,
        /// and the byte array fills the remaining 8 bytes.
        /// </summary>
        public static string ToGuidString(this int number, string discriminator = "")
        {
            // PadLeft never truncates, so only the first 8 characters count. For example, "orgId"
            // becomes three '\0' characters followed by "orgId".
            var paddedDiscriminator = discriminator.PadLeft(8, '\0');
            // Encoding.ASCII turns non-ASCII characters into '?', so different discriminators can
            // give the same bytes.
            var bytes = Encoding.ASCII.GetBytes(paddedDiscriminator.ToCharArray(), 0, 8);

            // The same number and discriminator always give the same string.
            return new Guid(number, 0, 0, bytes).ToString();
        }

        /// <summary>
        /// Produces a stable mapping from an organisation ID to a GUID for grouping together analytics events.
        /// </summary>
        public static string ToStableOrganisationGuid(this int number) => ToGuidString(number, "orgId");
    }
}
