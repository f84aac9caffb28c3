namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IHcpComposeWindowCloseCommandService : IComposeWindowCloseCommandService
    {
    }
}
