using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IComposeWindowCloseAttemptService : ISubjectProvider<Unit>
    {
    }
}
