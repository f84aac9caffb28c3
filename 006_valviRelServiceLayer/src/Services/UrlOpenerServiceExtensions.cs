/*
 * Lets callers draft an email with at most one address per recipient field. Each non-null address
 * is wrapped in a one-element array, and omitted fields pass through as null, matching the array
 * form that IUriOpenerService.OpenDraftEmail takes.
 */
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Services
{
    public static class UrlOpenerServiceExtensions
    {
        public static bool OpenDraftEmail(
            this IUriOpenerService uriOpenerService,
            string to = null,
            string cc = null,
            string bcc = null,
            string subject = null,
            string body = null)
        {
            return uriOpenerService.OpenDraftEmail(
                to == null ? null : new [] {to},
                cc == null ? null : new [] {cc},
                bcc == null ? null : new [] {bcc},
                subject,
                body
            );
        }
    }
}
