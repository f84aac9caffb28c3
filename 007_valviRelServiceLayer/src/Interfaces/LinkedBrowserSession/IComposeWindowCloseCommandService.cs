using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IComposeWindowCloseCommandService : ISubjectProvider<Unit>
    {
    }
}
