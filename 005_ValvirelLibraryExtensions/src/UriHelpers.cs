using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using Serilog.Events;

namespace Valvirel.Library.Extensions
{
    // ReSharper disable once InconsistentNaming
    public static class UriHelpers
    {
        /// <summary>
        /// Calls uri escape data, but does it in chunks to avoid Uri too long exception
        /// Safe - No exception
        /// </summary>
        public static string UriEscapeStringSafe(string value, string failureMessage) =>
            PerformSafe.Perform(() => _EscapeUriString(value), failureMessage, LogEventLevel.Error) ?? string.Empty;

        private static string _EscapeUriString(string value)
        {
            if (value.IsNullOrEmpty())
                return string.Empty;

            // Each chunk is escaped on its own to stay under the length limit of EscapeDataString.
            // For example, 70,000 characters gives chunks of 32,000, 32,000 and 6,000.
            var amountToRead = 32000;

            var numFullChunks = value.Length / amountToRead;
            if (numFullChunks == 0)
                return Uri.EscapeDataString(value);

            var builder = new StringBuilder();
            // The loop runs numFullChunks plus one times, and the last pass takes the remainder.
            // When the length is an exact multiple, that last chunk is empty and adds nothing.
            for (var chunkNumber = 0; chunkNumber <= numFullChunks; chunkNumber++)
            {
                var chunkText = chunkNumber < numFullChunks
                    ? value.Substring(amountToRead * chunkNumber, amountToRead)
                    : value.Substring(amountToRead * chunkNumber);

                var escapedChunkText = Uri.EscapeDataString(chunkText);

                builder.Append(escapedChunkText);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Build a mailto: string including optional to, cc, bcc and subject (if not empty, null or whitespace).
        /// </summary>
        public static string BuildMailtoUri(string to=null, string cc=null, string bcc=null, 
            string subject=null, string body=null) => 
            BuildMailtoUri(
                to== null ? null : new[] { to},
                cc== null ? null : new[] { cc},
                bcc== null ? null : new[] { bcc},
                subject, body);
        /// <summary>
        /// Recipient addresses are joined with commas but are not escaped. Only the subject and
        /// body are escaped. Empty parts are left out, and ? appears only when at least one query
        /// item is present.
        /// </summary>
        public static string BuildMailtoUri(string[] tos=null, string[] ccs=null, string[] bccs=null, 
            string subject=null, string body=null)
        {
            var result = "mailto:";
            var strTos = tos?.FilterNotNullImmutableArray().ToSeperatedString(",");
            var strCcs = ccs?.FilterNotNullImmutableArray().ToSeperatedString(",");
            var strBccs = bccs?.FilterNotNullImmutableArray().ToSeperatedString(",");

            var strSubject = subject.IsNullEmptyOrWhiteSpace() ? null : UriEscapeStringSafe(subject, $"UriOpenerService. Error escaping subject: {subject}.");
            var strBody = body.IsNullEmptyOrWhiteSpace() ? null : UriEscapeStringSafe(body, $"UriOpenerService. Error escaping body: {body}.");
            if (!strTos.IsNullEmptyOrWhiteSpace()) result += $"{strTos}";

            var additionalItems = new List<string>();
            if (!strCcs.IsNullEmptyOrWhiteSpace())
                additionalItems.Add($"cc={strCcs}");
            if (!strBccs.IsNullEmptyOrWhiteSpace())
                additionalItems.Add($"bcc={strBccs}");
            if (!strSubject.IsNullEmptyOrWhiteSpace())
                additionalItems.Add($"subject={strSubject}");
            if (!strBody.IsNullEmptyOrWhiteSpace())
                additionalItems.Add($"body={strBody}");
            if (additionalItems.Any())
                result += $"?{additionalItems.ToSeperatedString("&")}";
            return result;
        }

        /// <summary>
        /// Safely parses the provided path and appends the specified query parameters to it.
        /// </summary>
        public static string AppendQueryParametersToPath(
            string path, NameValueCollection additionalQueryParameters
        )
        {
            if (additionalQueryParameters == null || additionalQueryParameters.Count == 0)
            {
                // Avoid a malformed URI scenario (e.g. a trailing & causes
                // GET to fail on the Platform) and return the original
                return path;
            }

            // The dummy absolute base lets a relative path be parsed. Only the resulting
            // PathAndQuery is returned, so the host never appears in the output.
            var success =
                // Validation for an absolute URL is mandatory because we want
                // to catch badly formed paths which wouldn't be valid endpoints on our internal servers
                System.Uri.TryCreate("http://dummy.com/" + path.TrimStart('/'),
                    System.UriKind.Absolute, out Uri pathUri);

            if (!success)
            {
                throw new System.ArgumentException("UriHelpers: Error parsing " + path + ".", nameof(path));
            }

            // If a key is in both the path and the extra parameters, Add keeps both values under
            // that key, separated by commas.
            var pathQueryParameters = HttpUtility.ParseQueryString(pathUri.Query);

            // Parameters defined in the URI take priority and will not be overwritten
            pathQueryParameters.Add(additionalQueryParameters);

            // Remove any null values, because HttpUtility.ParseQueryString inserts them when there is no '=' delimiter
            _RemoveNullValues(pathQueryParameters);

            return new UriBuilder(pathUri)
            {
                Query = pathQueryParameters.ToString()
            }
            .Uri.PathAndQuery;
        }

        private static void _RemoveNullValues(NameValueCollection collection)
        {
            // AllKeys is a copy of the keys, so removing entries while iterating over it is
            // allowed.
            collection.AllKeys.Where(k => collection[k] == null).ForEach(k => collection.Remove(k));
        }
    }
}
