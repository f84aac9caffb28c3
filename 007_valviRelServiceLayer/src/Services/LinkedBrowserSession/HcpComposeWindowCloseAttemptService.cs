/*
 * Declares an empty class whose behaviour comes entirely from SubjectProvider of Unit, under its
 * own interface.
 */
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    public class HcpComposeWindowCloseAttemptService : SubjectProvider<Valvirel.Library.Extensions.Unit>, IHcpComposeWindowCloseAttemptService
    {
    }
}
