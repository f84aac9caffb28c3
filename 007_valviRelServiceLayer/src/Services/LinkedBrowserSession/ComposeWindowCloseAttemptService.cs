using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    public class ComposeWindowCloseAttemptService : SubjectProvider<Valvirel.Library.Extensions.Unit>, IComposeWindowCloseAttemptService
    {
    }
}
