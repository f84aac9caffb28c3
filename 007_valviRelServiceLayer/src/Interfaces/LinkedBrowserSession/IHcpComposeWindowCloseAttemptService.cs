namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IHcpComposeWindowCloseAttemptService : IComposeWindowCloseAttemptService
    {
    }
}
