using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    /// <summary>
    /// The processor factory of the inbox web view test runs (InboxWebviewTestsConfiguration).
    /// Those runs talk to the test server through the same handlers, so each processor is the one
    /// MessageProcessorFactory builds.
    /// </summary>
    public class StubMessageProcessorFactory : IMessageProcessorFactory
    {
        private readonly MessageProcessorFactory _factory;

        public StubMessageProcessorFactory(MessageProcessorFactory factory)
        {
            _factory = factory;
        }

        public IMessageProcessor CreateForInbox() => _factory.CreateForInbox();
        public IMessageProcessor CreateForCompose() => _factory.CreateForCompose();
        public IMessageProcessor CreateForDirectory() => _factory.CreateForDirectory();
        public IAmbientScribeMessageProcessor CreateForAmbientScribe() => _factory.CreateForAmbientScribe();
        public IDictationMessageProcessor CreateForDictation() => _factory.CreateForDictation();
        public IMessageProcessor CreateForHcpCompose() => _factory.CreateForHcpCompose();
    }
}
