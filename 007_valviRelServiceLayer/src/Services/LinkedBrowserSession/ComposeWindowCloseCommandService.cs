using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    public class ComposeWindowCloseCommandService : SubjectProvider<Valvirel.Library.Extensions.Unit>, IComposeWindowCloseCommandService
    {
    }
}
